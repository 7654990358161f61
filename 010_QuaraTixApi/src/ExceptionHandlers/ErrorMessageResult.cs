using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace QuaraTix.Api.ExceptionHandlers
{
    /// <summary>
    /// A <see cref="IHttpActionResult"/> that describes an error with a message.
    /// </summary>
    public class ErrorMessageResult : IHttpActionResult
    {
        /// <summary>
        /// Built by the caller; this result only hands it back.
        /// </summary>
        private readonly HttpResponseMessage _httpResponseMessage;
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessageResult"/> with the given
        /// <see cref="HttpResponseMessage"/>.
        /// </summary>
        /// <param name="httpResponseMessage">The <see cref="HttpResponseMessage"/> to send back.</param>
        public ErrorMessageResult(HttpResponseMessage httpResponseMessage)
        {
            _httpResponseMessage = httpResponseMessage;
        }

        /// <summary>
        /// <para>
        /// Asynchronously creates an <see cref="HttpResponseMessage"/> that describes and error message.
        /// </para>
        /// </summary>
        /// <param name="cancellationToken">This parameter is ignored by this result.</param>
        /// <returns>The error response message.</returns>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Returns the same instance on every call, whatever the token.
            return Task.FromResult(_httpResponseMessage);
        }
    }
}
