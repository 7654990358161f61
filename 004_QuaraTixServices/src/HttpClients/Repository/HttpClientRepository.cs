/*
 * Stores one named Client.HttpClient per name, built from IHttpClientFactory, an optional base URI
 * and, when useAuth is set, the GG API token. Register refuses a taken name instead of replacing
 * it, so callers wanting a new address must call UnRegister first. Resolve returns null for
 * unknown names rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using QuaraTix.Logging;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.HttpClients.Client;

namespace QuaraTix.Services.HttpClients.Repository
{
    /// <summary>
    /// Keeps one named client per name. Every access to the dictionary takes its lock, so a
    /// registration from a background task and lookups from other threads do not overlap.
    /// </summary>
    public class HttpClientRepository : IHttpClientRepository
    {
        private readonly Dictionary<string, IHttpClient> _clients = new Dictionary<string, IHttpClient>();

        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public HttpClientRepository(
            IHttpClientFactory httpClientFactory,
            IApplicationConfigurationService applicationConfigurationService,
            ILogger logger)
        {
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        /// <summary>
        /// The token is read from configuration at registration time, so a changed token only
        /// reaches a client registered after the change.
        /// </summary>
        public bool Register(string name, Uri uri, bool useAuth)
        {
            lock (_clients)
            {
                // A duplicate name returns false and keeps the existing client;
                // RegisterHttpClientsService uses that result to decide whether to raise its
                // event.
                if (_clients.ContainsKey(name))
                {
                    return false;
                }

                var httpClient = new Client.HttpClient(
                    _httpClientFactory,
                    uri,
                    useAuth ? _applicationConfigurationService.GGAPIAuthenticationToken : null,
                    _logger);
                _clients.Add(name, httpClient);
                return true;
            }
        }

        public IHttpClient Resolve(string name)
        {
            lock (_clients)
            {
                // An unknown name yields null; KeyboardShortcutService turns that null into an
                // exception.
                _clients.TryGetValue(name, out IHttpClient? httpClient);
                return httpClient;
            }
        }

        public bool UnRegister(string name)
        {
            lock (_clients)
            {
                // An unknown name returns false, so a second UnRegister of the same name just
                // reports false.
                _clients.TryGetValue(name, out IHttpClient? httpClient);
                if (httpClient is not null)
                {
                    _clients.Remove(name);
                    return true;
                }

                return false;
            }
        }

        public bool DoesClientExist(string name)
        {
            lock (_clients)
            {
                return _clients.ContainsKey(name);
            }
        }
    }
}
