namespace GG.Services.HttpClients;

/// <summary>
/// A client for one sub-app server, resolved by name from IHttpClientRepository. Request URIs are
/// relative to the server's address.
/// </summary>
public interface IGGHttpClient : IDisposable
{
    Task<HttpResponseMessage> GetAsync(Uri requestUri);

    Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent? content);

    Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent? content);
}
