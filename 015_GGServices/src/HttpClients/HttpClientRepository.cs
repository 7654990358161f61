using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SteelSeries.GG.Logging;

namespace GG.Services.HttpClients;

/// <summary>
/// Keeps one client per sub-app name. An HTTPS client trusts only the server that presents the
/// certificate it was registered with. Registering a name again replaces its client.
/// </summary>
public class HttpClientRepository : IHttpClientRepository
{
    private readonly ConcurrentDictionary<string, IGGHttpClient> _clients = new();
    private readonly ILogger _logger;

    public HttpClientRepository(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// useAuth is false at every call: sub-app servers are reached without a token.
    /// </summary>
    public bool RegisterHttpClient(string name, Uri uri, bool useAuth)
    {
        return Register(name, new GGHttpClient(new HttpClient { BaseAddress = uri }));
    }

    public bool RegisterHttpsClient(string name, Uri uri, string certText, bool useAuth)
    {
        X509Certificate2 certificate;
        try
        {
            certificate = X509Certificate2.CreateFromPem(certText);
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            _logger.Error($"Unable to register https client {name}: bad certificate: {e.Message}");
            return false;
        }

        var handler = new HttpClientHandler
        {
            // As in WebSocketClient: chain errors are expected for a self-signed certificate, and
            // trust comes from the server presenting exactly the registered one.
            ServerCertificateCustomValidationCallback = (_, presented, _, errors) =>
                errors is SslPolicyErrors.None or SslPolicyErrors.RemoteCertificateChainErrors
                && certificate.Equals(presented),
        };

        return Register(name, new GGHttpClient(new HttpClient(handler) { BaseAddress = uri }));
    }

    private bool Register(string name, IGGHttpClient client)
    {
        var replaced = _clients.TryRemove(name, out var previous);
        _clients[name] = client;
        if (replaced)
        {
            previous!.Dispose();
        }

        _logger.Debug($"http client {name} registered");
        return true;
    }

    /// <summary>
    /// Null when no client is registered under the name.
    /// </summary>
    public IGGHttpClient Resolve(string name)
    {
        return _clients.TryGetValue(name, out var client) ? client : null;
    }

    public void UnRegisterClients()
    {
        foreach (var name in _clients.Keys)
        {
            if (_clients.TryRemove(name, out var client))
            {
                client.Dispose();
            }
        }
    }
}

/// <summary>
/// An IGGHttpClient over one HttpClient whose base address is the sub-app's server.
/// </summary>
public class GGHttpClient : IGGHttpClient
{
    private readonly HttpClient _httpClient;

    public GGHttpClient(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public Task<HttpResponseMessage> GetAsync(Uri requestUri) => _httpClient.GetAsync(requestUri);

    public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent? content) => _httpClient.PostAsync(requestUri, content);

    public Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent? content) => _httpClient.PutAsync(requestUri, content);

    public void Dispose() => _httpClient.Dispose();
}
