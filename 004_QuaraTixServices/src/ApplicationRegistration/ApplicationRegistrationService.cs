/*
 * Talks to the GG local web service through the GG HTTP client to register this app, announce that
 * it is ready, and query the engine sub-app. Registration and readiness post JSON payloads to
 * /subApps/register and /subApps/ready, and each returns true only on a success status. Both
 * engine queries fetch /subApps and read the engine entry through one shared private helper. Each
 * public method runs inside a time-analysis scope that is disposed on return. Each logs exceptions
 * and returns false or null instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Models.SubApps;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.ApplicationRegistration
{
    /// <summary>
    /// handle sonar GG registration
    /// </summary>
    public class ApplicationRegistrationService : IApplicationRegistrationService
    {
        private const string GgSubAppsRegisterUri = "/subApps/register";
        private const string GgSubAppsReadyUri = "/subApps/ready";
        public const string GGSubAppsUri = "/subApps";
        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationRegistrationService" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="httpClientRepository">The HTTP client repository.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     logger
        ///     or
        ///     httpClientRepository
        /// </exception>
        public ApplicationRegistrationService(ILogger logger,
            IHttpClientRepository httpClientRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        }

        /// <summary>
        /// Registers this web server with GG to allow it to call back into Sonar via HTTP.
        /// </summary>
        /// <param name="webServerAddress">The web server address to register.</param>
        public async Task<bool> RegisterWebServerWithGG(string webServerAddress)
        {
            using var timeAnalysis = _logger.TimeAnalysis();

            try
            {
                var ggClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                // If the client can't be resolved, nothing is logged here and the method returns
                // false.
                if (ggClient != null)
                {
                    var subAppRegistrationPayload = new SubAppRegistrationPayload(webServerAddress);
                    var subAppRegistrationJson = JsonConvert.SerializeObject(subAppRegistrationPayload);

                    // The content is disposed once the post has completed.
                    using (var byteContent = ConvertJsonStringToContent(subAppRegistrationJson))
                    {
                        _logger.Debug($"register {webServerAddress} with GG with /subApps/register");

                        // Post payload
                        var postResult = await ggClient.PostAsync(new Uri(GgSubAppsRegisterUri, UriKind.Relative), byteContent).ConfigureAwait(true);

                        // Any 2xx status counts as success. Other statuses are logged with their
                        // reason phrase and fall through to false.
                        if (postResult.IsSuccessStatusCode)
                        {
                            _logger.Information("Sonar registered with GG");
                            return true;
                        }

                        _logger.Error("Unable to register with GG: {0}", postResult.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network and serialization failures are logged, not rethrown.
                _logger.Error(ex, "Unable to register with GG");
            }

            return false;
        }

        /// <summary>
        /// Sends the 'ready' notification to GG for integrated apps that have registered with GG.
        /// </summary>
        public async Task<bool> SendGGAppReady()
        {
            using var timeAnalysis = _logger.TimeAnalysis();

            try
            {
                var ggClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                // As in registration, a missing client silently yields false.
                if (ggClient != null)
                {
                    var subAppReadyPayload = new SubAppReadyPayload();
                    var subAppReadyJson = JsonConvert.SerializeObject(subAppReadyPayload);

                    using (var byteContent = ConvertJsonStringToContent(subAppReadyJson))
                    {
                        // Post payload
                        var postResult =
                            await ggClient.PostAsync(new Uri(GgSubAppsReadyUri, UriKind.Relative), byteContent).ConfigureAwait(true);

                        if (postResult.IsSuccessStatusCode)
                        {
                            _logger.Information("Sonar is ready to work with GG");
                            return true;
                        }

                        _logger.Error("Unable to notify we are ready {0}", postResult.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to notify we are ready");
            }

            return false;
        }

        public async Task<bool> IsEngineReady()
        {
            using var timeAnalysis = _logger.TimeAnalysis();

            try
            {
                var engineConnectionInfo = await GetEngineAppInformationAsync().ConfigureAwait(false);

                // Both a missing engine entry and a failed request yield false.
                return engineConnectionInfo?.IsReady ?? false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to get engine isRunning state");

                return false;
            }
        }

        /// <summary>
        /// Returns null when the client is missing, the request fails or an exception occurs, so
        /// callers must check the result for null.
        /// </summary>
        public async Task<App> GetEngineConnectionInformationsAsync()
        {
            using var timeAnalysis = _logger.TimeAnalysis();

            try
            {
                var engineConnectionInfo = await GetEngineAppInformationAsync().ConfigureAwait(false);

                return engineConnectionInfo;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to get engine connection information");
            }

            return null;
        }

        private async Task<App> GetEngineAppInformationAsync()
        {
            var ggClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

            if (ggClient != null)
            {
                // Exceptions here are not caught; they reach the public callers, which log them.
                var getSubAppsResult = await ggClient.GetAsync(new Uri(GGSubAppsUri, UriKind.Relative))
                    .ConfigureAwait(true);

                if (getSubAppsResult.IsSuccessStatusCode)
                {
                    var subAppJson = await getSubAppsResult.Content.ReadAsStringAsync().ConfigureAwait(true);
                    var ggSubApps = JsonConvert.DeserializeObject<GGSubApps>(subAppJson);

                    // If the body deserializes to null or has no SubApps, this line throws, and
                    // the caller's catch turns that into false or null.
                    return ggSubApps.SubApps.Engine;
                }

                // A non-success status is logged at information level and the helper returns null.
                _logger.Information($"Could not get sub-app information; {getSubAppsResult.StatusCode}: {getSubAppsResult.ReasonPhrase}");
            }
            else
            {
                _logger.Information("Could not resolve gg client");
            }

            return null;
        }

        private static ByteArrayContent ConvertJsonStringToContent(string jsonContent)
        {
            // The JSON is encoded as UTF-8 bytes and labelled application/json with no charset
            // parameter. The caller owns the returned content and disposes it.
            var byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonContent));
            byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return byteContent;
        }
    }
}
