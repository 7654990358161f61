using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using QuaraTix.Logging;

namespace QuaraTix.Api.ExceptionHandlers
{
    /// <summary>
    /// Builds JSON error responses and logs the failure in one step.
    /// </summary>
    public static class HttpResponseMessageHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns an HttpResponse with the given code, an an ErrorMessage with the given log message.
        /// </summary>
        /// <param name="code">The status code for the response.</param>
        /// <param name="logMessage">The message to log in the logger.</param>
        /// <returns>An <see cref="HttpResponseMessage"/> with the given contents and Status Code.</returns>
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicArguments",
            Justification = "logger's already been verified")]
        public static HttpResponseMessage GetErrorResponseMessageAndLog(
            ILogger logger,
            HttpStatusCode code,
            string logMessage)
        {
            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger), $"{nameof(logger)} can't be null");
            }

            // Reason phrase from the standard table, e.g. 404 gives "Not Found".
            string statusDescription = HttpWorkerRequest.GetStatusDescription((int)code);
            // The same text is logged and sent to the client in the body.
            logger.Error(logMessage);

            string contents = JsonConvert.SerializeObject(new ErrorMessage(logMessage));

            return new HttpResponseMessage
            {
                Content = new StringContent(contents, Encoding.UTF8, "application/json"),
                StatusCode = code,
                ReasonPhrase = statusDescription
            };
        }

        /// <summary>
        /// Returns an HttpResponse with the given code, an ErrorMessage with the given exception message,
        /// and logs a given exception
        /// </summary>
        /// <param name="code">The status code for the response.</param>
        /// <param name="e">The exception to log in the logger and get the message from for the
        /// contents of the response.</param>
        /// <returns>An <see cref="HttpResponseMessage"/> with the given contents and Status Code.</returns>
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicArguments",
            Justification = "logger and e's already been verified")]
        public static HttpResponseMessage GetErrorResponseMessageAndLog(
            ILogger logger,
            HttpStatusCode code,
            Exception e)
        {
            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger), $"{nameof(logger)} can't be null");
            }

            if (e is null)
            {
                throw new ArgumentNullException(nameof(e), $"{nameof(e)} can't be null");
            }

            string statusDescription = HttpWorkerRequest.GetStatusDescription((int)code);
            // The log entry carries the exception with the status description as its message.
            logger.Error(e, statusDescription);

            // The body carries the exception's own message, so that text reaches the client.
            string contents = JsonConvert.SerializeObject(new ErrorMessage(e.Message));
            return new HttpResponseMessage
            {
                Content = new StringContent(contents, Encoding.UTF8, "application/json"),
                StatusCode = code,
                ReasonPhrase = statusDescription
            };
        }

        #endregion Public Methods
    }
}
