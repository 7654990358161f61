/*
 * Logs an exception that Web API could not handle and replaces the response with a 500 carrying a
 * generic JSON error message. The response is wrapped in an ErrorMessageResult that hands back
 * this fixed message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;
using Newtonsoft.Json;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using Unity;

namespace QuaraTix.Api.ExceptionHandlers
{
    public class GlobalExceptionHandler : IExceptionHandler
    {
        private readonly ILogger _logger;
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();

        public GlobalExceptionHandler()
        {
            // Each handler instance resolves its logger once from the static, shared container.
            _logger = _container.Resolve<ILogger>();
        }

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "context already verified")]
        public async Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            // The logging and response building run on a thread-pool task that HandleAsync awaits;
            // cancellationToken is not passed to it.
            await Task.Run(() =>
            {
                _logger.Error(context.Exception, "An uncaught exception occured");
                string contents = JsonConvert.SerializeObject(
                            new ErrorMessage("There was an error during the request."));
                var errorResponse = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent(contents, Encoding.UTF8, "application/json"),
                    StatusCode = HttpStatusCode.InternalServerError,
                    ReasonPhrase = "Internal Server Error"
                };

                // Assigning Result marks the exception as handled, so the client gets this generic
                // response rather than the exception details.
                context.Result = new ErrorMessageResult(errorResponse);
            }).ConfigureAwait(true);
        }
    }
}
