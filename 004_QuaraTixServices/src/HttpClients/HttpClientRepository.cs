/*
 * Keeps a map from names to IHttpClient wrappers. Register builds each HttpClient from the shared
 * factory and logger and, when useAuth is true, from the authentication token read from the
 * configuration service at that moment. Every method locks the dictionary, so registration, lookup
 * and removal from several threads see a consistent map. Registering a name that already exists
 * changes nothing and returns false, and Resolve returns null for an unknown name.
 */
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.HttpClients;

/// <inheritdoc />
public class HttpClientRepository : IHttpClientRepository
{
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    private readonly ILogger _logger;

    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Each method locks on this dictionary before touching it.
    /// </summary>
    private readonly Dictionary<string, IHttpClient> _clients = new();

    /// <summary>
    ///     Initializes a new instance of the <see cref="HttpClientRepository" /> class.
    /// </summary>
    /// <param name="httpClientFactory">http client factory</param>
    /// <param name="applicationConfigurationService">Application configuration service</param>
    /// <param name="logger">Logger instance</param>
    /// <exception cref="ArgumentNullException">one of a parameter is null</exception>
    public HttpClientRepository(IHttpClientFactory httpClientFactory,
        IApplicationConfigurationService applicationConfigurationService,
        ILogger logger)
    {
        _applicationConfigurationService =
            applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
    }

    /// <inheritdoc />
    public bool Register(string name, Uri uri, bool useAuth)
    {
        lock (_clients)
        {
            // The first registration wins, and the existing client and its URI are kept.
            if (_clients.ContainsKey(name))
            {
                return false;
            }

            // When useAuth is false the token is null, which HttpClient treats like an empty
            // token, so it sends no Authorization header.
            var client = new HttpClient(_httpClientFactory, uri,
                useAuth ? _applicationConfigurationService.GGAPIAuthenticationToken : null, _logger);

            _clients.Add(name, client);

            return true;
        }
    }

    /// <inheritdoc />
    public IHttpClient Resolve(string name)
    {
        lock (_clients)
        {
            // TryGetValue leaves client null when the name is missing, so callers must handle
            // null.
            _clients.TryGetValue(name, out var client);

            return client;
        }
    }

    /// <inheritdoc />
    public bool UnRegister(string name)
    {
        lock (_clients)
        {
            _clients.TryGetValue(name, out var client);

            // Register never stores null, so a non-null client means the name was present.
            if (client != null)
            {
                _clients.Remove(name);

                return true;
            }

            return false;
        }
    }

    /// <inheritdoc />
    public bool DoesClientExist(string name)
    {
        lock (_clients)
        {
            return _clients.ContainsKey(name);
        }
    }
}
