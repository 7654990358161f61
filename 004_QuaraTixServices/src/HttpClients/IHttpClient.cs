using System.Net.Http;
using System.Threading.Tasks;

namespace QuaraTix.Services.HttpClients
{
    /// <summary>
    /// Wrapper around HTTP calls so that the retry behaviour can be set in one place.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// The plain calls may retry according to how the client is configured.
        /// </summary>
        Task<HttpResponseMessage> PostAsync(System.Uri requestUri, HttpContent content);
        /// <summary>
        /// Sends the content with a PUT request to the given URI.
        /// </summary>
        Task<HttpResponseMessage> PutAsync(System.Uri requestUri, HttpContent content);
        /// <summary>
        /// May retry according to how the client is configured, unlike GetAsyncWithoutRetry.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(System.Uri requestUri);

        /// <summary>
        /// Calls the GetAsync on the configured http endpoint without retry ability.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        Task<HttpResponseMessage> GetAsyncWithoutRetry(System.Uri requestUri);
    }
}
