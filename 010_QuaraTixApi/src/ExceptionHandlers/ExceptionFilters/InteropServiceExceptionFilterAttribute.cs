using System.Diagnostics.CodeAnalysis;
using System.Net;
using QuaraTix.Models.Exceptions;

namespace QuaraTix.Api.ExceptionHandlers.ExceptionFilters
{
    /// <summary>
    /// An attribute to decorate methods or controllers to give an HTTP 500 Internal Server Error response
    /// when an <see cref="InteropServicesException"/> occurs.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1062:ValidateArgumentsOfPublicArguments",
        Justification = "base verifies paramerters")]
    public class InteropServiceExceptionFilterAttribute : HttpResponseExceptionFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InteropServiceExceptionFilterAttribute"/>.
        /// </summary>
        public InteropServiceExceptionFilterAttribute() : base(typeof(InteropServicesException))
        {
            // Same as the base default, set explicitly. Derived exception types also match.
            StatusCode = HttpStatusCode.InternalServerError;
        }
    }
}
