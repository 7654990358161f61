using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace QuaraTix.Api.ExceptionHandlers.ExceptionFilters
{
    /// <summary>
    /// An attribute to decorate controllers and methods with to give an HTTP 400 Bad Request
    /// response and log when an <see cref="ArgumentException"/> occurs.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1062:ValidateArgumentsOfPublicArguments",
        Justification = "base verifies paramerters")]
    public class ArgumentExceptionFilterAttribute : HttpResponseExceptionFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentExceptionFilterAttribute"/>.
        /// </summary>
        public ArgumentExceptionFilterAttribute() : base(typeof(ArgumentException))
        {
            // Also matches ArgumentNullException, since the base matches derived types. Either
            // gives 400.
            StatusCode = HttpStatusCode.BadRequest;
        }
    }
}
