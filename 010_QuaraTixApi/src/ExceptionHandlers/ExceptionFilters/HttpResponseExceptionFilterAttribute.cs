using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using Unity;

namespace QuaraTix.Api.ExceptionHandlers.ExceptionFilters
{
    /// <summary>
    /// A base class to inherit from when creating an attribute to decorate controllers or methods with to
    /// give a particular HTTP response.
    /// </summary>
    public class HttpResponseExceptionFilterAttribute : ExceptionFilterAttribute
    {
        /// <summary>
        /// Resolved once per attribute type. Each attribute instance resolves its own logger in the
        /// constructor.
        /// </summary>
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();
        private readonly ILogger _logger;

        /// <summary>
        /// Status code to display when this exception occurs.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.InternalServerError;

        /// <summary>
        /// Initializes a new instance of <see cref="HttpResponseExceptionFilterAttribute"/> with the given
        /// <paramref name="exceptionType"/>
        /// </summary>
        /// <param name="exceptionType">The type of exception this attribute is targetting.</param>
        public HttpResponseExceptionFilterAttribute(Type exceptionType)
        {
            Type = exceptionType;
            _logger = _container.Resolve<ILogger>();
        }

        /// <summary>
        /// The type of exception this attribute is targetting.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// A message prefix to append to this response.
        /// </summary>
        public string MessagePrefix { get; set; }

        [SuppressMessage(
            category: "Microsoft.Usage",
            checkId: "CA2219:DoNotRaiseExceptionsInExceptionClauses",
            Justification = "the exceptions are the same and are logged.")]
        [SuppressMessage(
            category: "Microsoft.Performance",
            checkId: "RS0031:PublicAPIWithOptional",
            Justification = "Suppression typically used for API functions with more than 8 parameters" +
                            "i.e. too many optional parameters." +
                            "This function is an override from the base and only has 1 parameter.")]
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "actionExecutedContext is checked for null beforehand")]
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // Returns without a response when there is no context or no exception.
            if (actionExecutedContext?.Exception is null)
            {
                return;
            }

            // Derived exception types match too. Others are left for other filters or the global
            // handler.
            if (Type.IsAssignableFrom(actionExecutedContext.Exception.GetType()))
            {
                string errorMessage = GetErrorMessage(actionExecutedContext);
                _logger.Error(actionExecutedContext.Exception, errorMessage);

                // Whether exception details appear in the body depends on the configuration's
                // error-detail policy.
                actionExecutedContext.Response = actionExecutedContext.Request.CreateErrorResponse(
                    StatusCode,
                    errorMessage,
                    actionExecutedContext.Exception);

                // exception handling was done, clear original exception so it doesn't propagate to any middleware
                actionExecutedContext.Exception = null;
            }
        }

        /// <summary>
        /// Formats the error message for logging or display.
        /// </summary>
        /// <param name="actionExecutedContext">The context of the action executed to get information about the failed
        /// response.</param>
        /// <returns>Returns the error message to log or display.</returns>
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "actionExecutedContext is validated by the method calling this method")]
        private string GetErrorMessage(HttpActionExecutedContext actionExecutedContext)
        {
            int statusCode = (int)StatusCode;
            string statusDescription = HttpWorkerRequest.GetStatusDescription(statusCode);
            Uri requestUrl = actionExecutedContext.ActionContext.Request.RequestUri;
            // Without a prefix, the message starts straight at "Request".
            string prefix = MessagePrefix is null ? string.Empty : MessagePrefix + ": ";

            // With MessagePrefix "Load" and StatusCode 400, this gives "Load: Request <url> failed
            // with status code 400: Bad Request".
            return string.Format(
                "{0}Request {1} failed with status code {2}: {3}",
                prefix,
                requestUrl,
                statusCode,
                statusDescription);
        }
    }
}
