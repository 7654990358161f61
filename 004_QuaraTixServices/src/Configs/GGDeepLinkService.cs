/*
 * Requests a deep link from a remote HTTP service. It resolves a named HTTP client from the
 * repository, posts the app name and path as a JSON body, and returns the link field of the JSON
 * reply. Nested payload and response classes fix the JSON property names on both sides of the
 * exchange.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.Configs;

public class GGDeepLinkService : IGGDeepLinkService
{
    private const string GgBuildDeepLink = "/deepLink/generate";
    private readonly IHttpClientRepository _httpClientRepository;

    public GGDeepLinkService(IHttpClientRepository httpClientRepository)
    {
        _httpClientRepository = httpClientRepository;
    }
    public async Task<string> GetDeepLink(string appName, string path)
    {
        // If the named client is missing, this fails fast with InvalidOperationException before
        // any payload is built.
        var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable");

        var deepLinkPayload = new DeepLinkPayload
        {
            UrlEncodedSubAppName = appName,
            UrlEncodedUriData = path
        };

        var jsonPayload = JsonConvert.SerializeObject(deepLinkPayload);

        using var stringBody = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        // The relative path is resolved against the client's base address. The StringContent is
        // disposed when the method exits.
        var response = await httpClient.PostAsync(new Uri(GgBuildDeepLink, UriKind.Relative), stringBody).ConfigureAwait(true);

        if (response.IsSuccessStatusCode)
        {
            var deepLinkResponse = JsonConvert.DeserializeObject<DeepLinkResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(true));
            return deepLinkResponse.DeepLink;
        }
        else
        {
            // Any non-success status becomes a WebServiceException carrying the app, path, status
            // code and reason phrase, and the response body is not read.
            throw new WebServiceException($"Failed to build deep link for app {appName} at path {path}. Received response {response.StatusCode}: {response.ReasonPhrase}");
        }
    }

    internal class DeepLinkPayload
    {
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
