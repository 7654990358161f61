/*
 * Creates and removes the application's named HTTP clients in IHttpClientRepository, and raises
 * HttpClientRegistered for each name that gets newly registered. RegisterHttpClients builds the
 * GG, config-sharing, CDN and external clients from configured endpoints. The engine client is
 * built separately by RegisterEngineClient on a background task. Before that client is registered,
 * its certificate text is given to ICertificateValidationService so the validation callback can
 * match the engine server's key. UnRegisterHttpClients removes all five names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.ApplicationRegistration;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.HttpClients
{
    public class RegisterHttpClientsService : IRegisterHttpClientsService
    {
        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly IApplicationRegistrationService _applicationRegistrationService;
        private readonly ICertificateValidationService _registerServerCertificateService;

        /// <summary>
        /// Names whose existing registration is replayed to each new subscriber; here only the
        /// engine client.
        /// </summary>
        private static readonly string[] _clientWithNotification = new[] { Constants.HttpClients.EngineClient };
        /// <summary>
        /// Backing delegate for the custom event accessors, which are needed so that subscribing
        /// can also replay past registrations.
        /// </summary>
        private EventHandler<SubAppsEventArgs>? _httpClientRegistered;

        public RegisterHttpClientsService(
            ILogger logger,
            IHttpClientRepository httpClientRepository,
            IApplicationConfigurationService applicationConfigurationService,
            IApplicationRegistrationService applicationRegistrationService,
            ICertificateValidationService registerServerCertificateService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            _applicationRegistrationService = applicationRegistrationService ?? throw new ArgumentNullException(nameof(applicationRegistrationService));
            _registerServerCertificateService = registerServerCertificateService ?? throw new ArgumentNullException(nameof(registerServerCertificateService));
        }

        public event EventHandler<SubAppsEventArgs> HttpClientRegistered
        {
            add
            {
                // Null handlers are ignored. Only the new handler is invoked, once for each listed
                // client already in the repository, so a subscriber that attaches after the engine
                // client exists still hears about it and earlier subscribers are not notified
                // twice.
                if (value is not null)
                {
                    _httpClientRegistered += value;
                    foreach (var client in _clientWithNotification.Where(c => _httpClientRepository.DoesClientExist(c)))
                    {
                        value.Invoke(this, new SubAppsEventArgs(client));
                    }
                }
            }

            remove => _httpClientRegistered -= value;
        }

        public void RegisterHttpClients()
        {
            using var _ = _logger.TimeAnalysis();
            // One try covers all four registrations, so if a Uri throws (for example a missing or
            // malformed endpoint), the clients after it are skipped and the error is only logged.
            try
            {
                // Only the GG client passes true, which makes the repository attach the configured
                // GG API token.
                RegisterHttpClient(
                    new Uri(
                        _applicationConfigurationService
                            .GGWebServerEndpoint),
                    Constants.HttpClients.GGClient,
                    true);

                RegisterHttpClient(
                    new Uri(
                        _applicationConfigurationService
                            .ConfigSharingEndpoint),
                    Constants.HttpClients.ConfigSharingClient,
                    false);

                RegisterHttpClient(
                    new Uri(
                        _applicationConfigurationService
                            .ConfigSharingCdnEndpoint),
                    Constants.HttpClients.ConfigSharingCdnClient,
                    false);

                RegisterHttpClient(
                    null,
                    Constants.HttpClients.ExternalHttpClient,
                    false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to register http clients");
            }
        }

        public void RegisterEngineClient()
        {
            // Register returns false for a name already present. Removing first lets a new engine
            // address replace the old client and raise the event. Until the task finishes, Resolve
            // returns null for the engine name.
            _httpClientRepository.UnRegister(Constants.HttpClients.EngineClient);
            RegisterEngineHttpsClient();
        }

        public void UnRegisterHttpClients()
        {
            using var _ = _logger.TimeAnalysis();
            _httpClientRepository.UnRegister(Constants.HttpClients.GGClient);
            _httpClientRepository.UnRegister(Constants.HttpClients.EngineClient);
            _httpClientRepository.UnRegister(Constants.HttpClients.ConfigSharingClient);
            _httpClientRepository.UnRegister(Constants.HttpClients.ConfigSharingCdnClient);
            _httpClientRepository.UnRegister(Constants.HttpClients.ExternalHttpClient);
        }

        /// <summary>
        /// The work runs in Task.Run and is not awaited, so these catch blocks only see exceptions
        /// thrown while scheduling; failures inside the task are logged by its continuation.
        /// </summary>
        private void RegisterEngineHttpsClient()
        {
            try
            {
                _ = Task.Run(async () =>
                    {
                        var engineConnectionInformations = await _applicationRegistrationService
                            .GetEngineConnectionInformationsAsync()
                            .ConfigureAwait(true);
                        if (engineConnectionInformations is not null)
                        {
                            // When the engine is not ready, nothing is registered and nothing here
                            // retries; RegisterEngineClient must be called again.
                            if (engineConnectionInformations.IsReady)
                            {
                                // The certificate is added before the client exists, so the first
                                // HTTPS request to the engine finds its key in the known list.
                                // Blank or unparsable text throws here and faults the task, and
                                // the client is then not registered.
                                _registerServerCertificateService.AddCertificate(engineConnectionInformations
                                    .SecretMetadata.EncryptedWebServerAddressCertText);
                                RegisterHttpClient(
                                    new Uri(
                                        $"https://{engineConnectionInformations.Metadata.EncryptedWebServerAddress}"),
                                    Constants.HttpClients.EngineClient,
                                    false);
                            }
                            else
                            {
                                _logger.Information("Engine is not yet ready for communication");
                            }
                        }
                        else
                        {
                            _logger.Information("Unable to register to engine client: No Engine connection information");
                        }
                    }
                ).ContinueWith(t =>
                    {
                        // OnlyOnFaulted means this runs only when the task failed, so Exception is
                        // set. Each inner exception is logged at debug level before the aggregate
                        // is logged as an error.
                        foreach (var exc in t.Exception!.InnerExceptions)
                        {
                            _logger.Debug(exc, "RegisterEngineHttpsClient inner exception");
                        }

                        _logger.Error(t.Exception, "Unable to register to engine client");
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (AggregateException e)
            {
                foreach (var exc in e.InnerExceptions)
                {
                    _logger.Debug(exc, "RegisterEngineHttpsClient inner exception");
                }

                _logger.Error(e, "Unable to register to engine client");
            }
            catch (Exception e)
            {
                _logger.Error(e,
                    "Unable to register to engine client: cannot process Engine certificate");
            }
        }

        /// <summary>
        /// The event is raised only when Register added the name. It is raised on the calling
        /// thread, which for the engine client is a thread-pool thread.
        /// </summary>
        private void RegisterHttpClient(
                Uri? uri,
                string clientName,
                bool secured)
        {
            _logger.Debug($"Add an http client {clientName} - {uri} - {secured}");
            var registered = _httpClientRepository.Register(
                clientName,
                uri,
                secured);
            if (registered)
            {
                _httpClientRegistered?.Invoke(
                    this,
                    new SubAppsEventArgs(clientName));
            }
        }
    }
}
