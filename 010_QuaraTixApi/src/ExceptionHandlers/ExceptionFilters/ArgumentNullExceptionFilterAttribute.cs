using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace QuaraTix.Api.ExceptionHandlers.ExceptionFilters
{
    /// <summary>
    /// An attribute to decorate controllers and methods with to give an HTTP 400 Bad Request
    /// response and log when an <see cref="ArgumentNullException"/> occurs.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1062:ValidateArgumentsOfPublicArguments",
        Justification = "base verifies paramerters")]
    public class ArgumentNullExceptionFilterAttribute : HttpResponseExceptionFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentNullExceptionFilterAttribute"/>.
        /// </summary>
        public ArgumentNullExceptionFilterAttribute() : base(typeof(ArgumentNullException))
        {
            // Gives the same 400 as ArgumentExceptionFilterAttribute, which also matches this
            // type.
            StatusCode = HttpStatusCode.BadRequest;
        }
    }
}
