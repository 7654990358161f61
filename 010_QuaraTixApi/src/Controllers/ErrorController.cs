/*
 * Serves as the global error endpoint at /error and turns the exception captured by the
 * exception-handling middleware into an error body with a status code. The host environment is
 * read once, in the constructor. In development and staging the body is a DevelopmentErrorMessage
 * that carries the inner-exception chain, the request path and the status code. In other
 * environments the body holds only the top-level message. The endpoint is hidden from API
 * exploration. A request that carries no captured exception is answered with 403.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using QuaraTix.Api.ExceptionHandlers;
using QuaraTix.Logging;
using System;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("/")]
    public class ErrorController : ControllerBase
    {
        private const string RelativeRoute = "error";
        /// <summary>
        /// Absolute path "/error", built from the same constant the action's route uses, so the two
        /// stay in step.
        /// </summary>
        public const string Route = "/" + RelativeRoute;
        private const string MessagePrefix = "Global error handler: ";
        private readonly ILogger _logger;
        private readonly bool _isDevelopment;

        public ErrorController(IHostEnvironment hostEnvironment, ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(hostEnvironment);

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Staging is treated like development, so detailed errors are returned there as well.
            _isDevelopment = hostEnvironment.IsDevelopment() || hostEnvironment.IsStaging();
        }

        [Route(RelativeRoute)]
        public ObjectResult Error()
        {
            using (_logger.TimeAnalysis())
            {
                var exceptionHandlerFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();

                // This feature is present only when the request was re-executed after an
                // exception, so its absence means /error was requested directly.
                if (exceptionHandlerFeature == null)
                    return new ObjectResult(new ErrorMessage(MessagePrefix + "user call to non-public api"))
                    { StatusCode = 403 };

                ErrorMessage errorMessage;
                var statusCode = GetStatusCode(exceptionHandlerFeature.Error);
                if (!_isDevelopment)
                {
                    errorMessage = new ErrorMessage(exceptionHandlerFeature.Error.Message);
                }
                else
                {
                    var exceptionHandlerPathFeature = HttpContext.Features.Get<IExceptionHandlerPathFeature>();
                    errorMessage = new DevelopmentErrorMessage(exceptionHandlerFeature.Error)
                    {
                        Error = GetMessage(exceptionHandlerFeature.Error),
                        Request = exceptionHandlerPathFeature?.Path ?? "<unavailable>",
                        StatusCode = statusCode
                    };
                }
                // The exception is logged in every environment, and the message text comes from
                // the ErrorMessage's string conversion.
                _logger.Error(exceptionHandlerFeature.Error, MessagePrefix + errorMessage);
                return new ObjectResult(errorMessage)
                { StatusCode = statusCode };
            }
        }

        private static int GetStatusCode(Exception ex)
        {
            // ArgumentException and any type derived from it, such as ArgumentNullException, map
            // to 400, and every other exception maps to 500.
            return ex is ArgumentException ? 400 : 500;
        }

        private static string GetMessage(Exception ex)
        {
            // Walks the inner exceptions recursively. An outer "A" with an inner "B" yields "A", a
            // newline, then " --> B", and each deeper level adds one more arrow segment.
            if (ex.InnerException != null)
                return $"{ex.Message}{Environment.NewLine} --> {GetMessage(ex.InnerException)}";
            else
                return ex.Message;
        }
    }
}
