/*
 * Calls the GG HTTP client, resolved by name from a repository, to register a web server address,
 * to announce readiness, and to read the engine's entry from the sub-apps listing. Each public
 * method runs inside a timing scope from the logger. Each one turns every failure into false or
 * null instead of throwing: an unresolved client, a non-success status or an exception. The two
 * POST calls send UTF-8 JSON built by ConvertJsonStringToContent. IsEngineReady and
 * GetEngineConnectionInformationsAsync share GetEngineAppInformationAsync: one returns the App's
 * IsReady flag and the other returns the whole App.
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
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class ApplicationRegistrationService : IApplicationRegistrationService
    {
        private const string GgSubAppsRegisterUri = "/subApps/register";
        private const string GgSubAppsReadyUri = "/subApps/ready";
        /// <summary>
        /// This path is relative and is resolved against the GG client's base address when the GET
        /// is sent.
        /// </summary>
        public const string GGSubAppsUri = "/subApps";

        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;

        public ApplicationRegistrationService(ILogger logger, IHttpClientRepository httpClientRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        }

        public async Task<bool> RegisterWebServerWithGG(string webServerAddress)
        {
            // The timing scope is disposed when the method exits, so the measured time includes
            // the HTTP call and any catch handling.
            using var _ = _logger.TimeAnalysis();

            try
            {
                var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                // An unresolved client is not logged here; execution falls through to return
                // false.
                if (client != null)
                {
                    var payload = new SubAppRegistrationPayload(webServerAddress);
                    string content = JsonConvert.SerializeObject(payload);
                    using var byteContent = ConvertJsonStringToContent(content);
                    _logger.Debug($"register {webServerAddress} with GG with {GgSubAppsRegisterUri}");
                    HttpResponseMessage result = await client.PostAsync(new Uri(GgSubAppsRegisterUri, UriKind.Relative), byteContent).ConfigureAwait(true);

                    if (result.IsSuccessStatusCode)
                    {
                        _logger.Information("Sonar registered with GG");
                        return true;
                    }

                    // Only a non-success status logs its reason phrase. Execution then falls
                    // through to the shared false return.
                    _logger.Error("Unable to register with GG: {0}", result.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to register with GG");
            }

            return false;
        }

        public async Task<bool> SendGGAppReady()
        {
            using var _ = _logger.TimeAnalysis();

            try
            {
                var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                if (client != null)
                {
                    var ggAppReadyEventPayloadData = new SubAppReadyPayload();
                    string content = JsonConvert.SerializeObject(ggAppReadyEventPayloadData);
                    using var byteContent = ConvertJsonStringToContent(content);
                    // The readiness payload is built from a parameterless model, so the body does
                    // not depend on any input to this method.
                    HttpResponseMessage result = await client.PostAsync(new Uri(GgSubAppsReadyUri, UriKind.Relative), byteContent).ConfigureAwait(true);

                    if (result.IsSuccessStatusCode)
                    {
                        _logger.Information("Sonar is ready to work with GG");
                        return true;
                    }

                    _logger.Error("Unable to notify we are ready {0}", result.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to notify we are ready");
            }

            return false;
        }

        public async Task<bool> IsEngineReady()
        {
            using var _ = _logger.TimeAnalysis();

            try
            {
                var gg = await GetEngineAppInformationAsync().ConfigureAwait(false);
                // A null App, whether from an unresolved client or a failed status, counts as not
                // ready.
                return gg?.IsReady ?? false;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to get engine isRunning state");
                return false;
            }
        }

        public async Task<App> GetEngineConnectionInformationsAsync()
        {
            using var _ = _logger.TimeAnalysis();

            try
            {
                // Failures inside the helper that are not exceptions come back as null without
                // reaching this catch; the helper has already logged them at Information level.
                return await GetEngineAppInformationAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to get engine connection information");
                return null;
            }
        }

        /// <summary>
        /// Returns null after an Information log when the client cannot be resolved or the status
        /// is not a success. A body that deserializes to null, or that lacks SubApps, throws here,
        /// and the callers' catch blocks turn that into false or null.
        /// </summary>
        private async Task<App> GetEngineAppInformationAsync()
        {
            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (client != null)
            {
                var result = await client.GetAsync(new Uri(GGSubAppsUri, UriKind.Relative)).ConfigureAwait(true);
                if (result.IsSuccessStatusCode)
                {
                    string content = await result.Content.ReadAsStringAsync().ConfigureAwait(true);
                    var ggSubAppsModel = JsonConvert.DeserializeObject<GGSubApps>(content);
                    return ggSubAppsModel.SubApps.Engine;
                }

                _logger.Information($"Could not get sub-app information; {result.StatusCode}: {result.ReasonPhrase}");
            }
            else
            {
                _logger.Information("Could not resolve gg client");
            }

            return null;
        }

        /// <summary>
        /// The bytes are UTF-8, and the content type is set without a charset parameter.
        /// </summary>
        private static ByteArrayContent ConvertJsonStringToContent(string jsonContent)
        {
            return new ByteArrayContent(Encoding.UTF8.GetBytes(jsonContent))
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
            };
        }
    }
}
