/*
 * Asks the GG service over HTTP to build a deep link for a sub-app and a path, and returns the
 * link string from its JSON reply. The named HTTP client is resolved on each call. The request
 * body and the reply are small Json.NET-mapped classes nested below.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    /// <inheritdoc />
    public class GGDeepLinkService : IGGDeepLinkService
    {
        private const string GgBuildDeepLink = "/deepLink/generate";

        private readonly IHttpClientRepository _httpClientRepository;

        /// <inheritdoc />
        public GGDeepLinkService(IHttpClientRepository httpClientRepository)
        {
            _httpClientRepository = httpClientRepository;
        }

        /// <inheritdoc />
        public async Task<string> GetDeepLink(string appName, string path)
        {
            // Throws at once when the repository has no client under that name, before any request
            // is built.
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable");

            var payload = JsonConvert.SerializeObject(new DeepLinkPayload
            {
                UrlEncodedSubAppName = appName,
                UrlEncodedUriData = path,
            });

            using var stringBody = new StringContent(payload, Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(new Uri(GgBuildDeepLink, UriKind.Relative), stringBody).ConfigureAwait(true);
            // Any non-success status falls through to the exception below, which carries the
            // status code and the reason phrase.
            if (response.IsSuccessStatusCode)
            {
                var result = JsonConvert.DeserializeObject<DeepLinkResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                // A reply body of the JSON literal null deserializes to null, and reading DeepLink
                // from it then throws.
                return result.DeepLink;
            }

            throw new WebServiceException($"Failed to build deep link for app {appName} at path {path}. Received response {response.StatusCode}: {response.ReasonPhrase}");
        }

        internal class DeepLinkPayload
        {
            /// <summary>
            /// The JsonProperty names are what goes on the wire. Renaming the C# properties does
            /// not change the request.
            /// </summary>
            [JsonProperty("urlEncodedSubAppName")]
            public string UrlEncodedSubAppName { get; set; }

            [JsonProperty("urlEncodedUriData")]
            public string UrlEncodedUriData { get; set; }
        }

        internal class DeepLinkResponse
        {
            [JsonProperty("deepLink")]
            public string DeepLink { get; set; }
        }
    }
}
