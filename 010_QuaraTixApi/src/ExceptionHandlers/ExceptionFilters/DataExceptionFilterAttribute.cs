using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace QuaraTix.Api.ExceptionHandlers.ExceptionFilters
{
    /// <summary>
    /// An attribute to decorate controllers and methods with to give an HTTP 500 Internal Server Error
    /// response and log when a <see cref="DataException"/> occurs.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1062:ValidateArgumentsOfPublicArguments",
        Justification = "base verifies paramerters")]
    public class DataExceptionFilterAttribute : HttpResponseExceptionFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataExceptionFilterAttribute"/>.
        /// </summary>
        public DataExceptionFilterAttribute() : base(typeof(DataException))
        {
            // Matches DataException and any type derived from it, and responds with 500.
            StatusCode = HttpStatusCode.InternalServerError;
        }
    }
}
