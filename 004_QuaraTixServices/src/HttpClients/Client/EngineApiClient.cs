/*
 * Calls the Engine's HTTP API through the client registered as the Engine client, after checking
 * that the application registration service reports the Engine as ready. Get runs the request on
 * the thread pool, blocks for the result and returns null on any failure. Post starts the request
 * and returns without waiting, and only logs failures. Neither method throws for request errors.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Services.ApplicationRegistration;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.HttpClients.Client
{
    public class EngineApiClient : IEngineApiClient
    {
        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly IApplicationRegistrationService _applicationRegistrationService;

        public EngineApiClient(
            ILogger logger,
            IHttpClientRepository httpClientFactory,
            IApplicationRegistrationService applicationRegistrationService)
        {
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));
            _httpClientRepository = httpClientFactory ??
                                    throw new ArgumentNullException(nameof(httpClientFactory));
            _applicationRegistrationService = applicationRegistrationService ?? 
                                              throw new ArgumentNullException(nameof(applicationRegistrationService));
        }

        /// <inheritdoc />
        public TResponse Get<TResponse>(
            string relativeUri,
            JsonSerializerSettings settings = null)
            where TResponse : class
        {
            // Blocks the caller until the request finishes. An Engine that is not ready, a missing
            // client, a non-success status, and any exception from sending, reading or
            // deserializing all yield null. Only the exceptions are logged.
            return Task.Run(async () =>
            {
                try
                {
                    var sonarHttpClient = await ResolveEngineClient().ConfigureAwait(true);
                    if (sonarHttpClient == null)
                    {
                        return default;
                    }

                    var response = await sonarHttpClient
                        .GetAsync(new Uri(relativeUri, UriKind.Relative)).ConfigureAwait(true);

                    // A non-success status returns null without logging, unlike Post, which logs
                    // it.
                    if (!response.IsSuccessStatusCode)
                    {
                        return default;
                    }

                    var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(true);

                    // Null settings leave Json.NET on its default settings.
                    return JsonConvert.DeserializeObject<TResponse>(responseContent, settings);
                }
                catch (Exception e)
                {
                    _logger.Warning(e, $"Get request to Engine {relativeUri} failed");
                    return default;
                }
            }).Result;
        }

        /// <inheritdoc />
        public void Post<TRequest>(
            string relativeUri,
            TRequest body)
        {
            // The task is not awaited, so Post returns before the request is sent and callers
            // cannot observe its outcome. Errors stay inside the task.
            Task.Run(async () =>
            {
                try
                {
                    var sonarHttpClient = await ResolveEngineClient().ConfigureAwait(true);
                    if (sonarHttpClient == null)
                    {
                        return;
                    }

                    // Serialized with Json.NET defaults. The same JSON text goes into the error
                    // log when the status is not a success.
                    var json = JsonConvert.SerializeObject(body);

                    using var byteContent = ConvertJsonStringToContent(json);
                    using var response = await sonarHttpClient.PostAsync(new Uri(relativeUri, UriKind.Relative),
                        byteContent).ConfigureAwait(true);

                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error(
                            $"Post request to Engine {relativeUri} failed with status code {response.StatusCode} and body {json}");
                    }
                }
                catch (Exception e)
                {
                    _logger.Warning(e, $"Post request to Engine {relativeUri} failed");
                }
            });
        }

        /// <summary>
        /// Returns null when the Engine is not ready, without resolving a client. The repository
        /// may also return null, and callers handle that the same way.
        /// </summary>
        private async Task<IHttpClient?> ResolveEngineClient()
        {
            if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
            {
                return null;
            }
            return _httpClientRepository.Resolve(Constants.HttpClients.EngineClient);
        }

        private static ByteArrayContent ConvertJsonStringToContent(string jsonContent)
        {
            // Sends the JSON as UTF-8 bytes with the application/json content type and no charset
            // parameter.
            var httpContent = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonContent));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return httpContent;
        }
    }
}
