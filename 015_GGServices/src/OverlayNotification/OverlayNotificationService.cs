/*
 * Forwards overlay registration, queries, updates and show requests over HTTP to the sub-app
 * registered as OLD_GG, waiting synchronously for each response. Each public method builds an
 * endpoint from OldGGEndpoints and calls one of three private helpers, for GET, PUT or POST. Each
 * helper first checks through TryResolveOldGGClient that the sub-app is running and has a
 * registered client, and throws InvalidOperationException if not. Payloads are serialized to JSON,
 * and non-success status codes become HttpRequestException. GET bodies are deserialized into a
 * private envelope record, whose data the public method copies into a model; every failure is
 * logged and rethrown.
 */
using GG.Models.OverlayNotification;
using GG.Services.HttpClients;
using GG.Services.SubApps;
using SteelSeries.GG.Logging;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using static GG.Services.Constants;

namespace GG.Services.OverlayNotification
{
    /// <summary>
    /// Implementation of IOverlayNotificationService that forwards calls
    /// to Old GG over Http and returns the responses.
    /// </summary>
    public class OverlayNotificationService : IOverlayNotificationService
    {
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly ILogger _logger;
        private readonly ISubAppsService _subAppsService;

        public OverlayNotificationService(IHttpClientRepository httpClientRepository, ILogger logger, ISubAppsService subAppsService)
        {
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
        }

        /// <summary>
        /// Register overlay
        /// </summary>
        /// <param name="payload">Overlay payload</param>
        public void RegisterOverlays(RegisterOverlayPayload payload)
        {
            // Uses the same collection URI as GetAllOverlays, distinguished only by the POST verb.
            ForwardPost(OldGGEndpoints.OVERLAYS_URI, payload, "Register overlays");
        }

        /// <summary>
        /// Get all overlays
        /// </summary>
        /// <returns>All overlays</returns>
        public Overlays GetAllOverlays()
        {
            // The response body must wrap the data under "get_overlay_settings". If that property
            // is missing, Data keeps its default empty instance instead of being null.
            var response = ForwardGet<RawOverlaysResponse>(
                OldGGEndpoints.OVERLAYS_URI,
                "Get all overlays");

            // Only Settings and ProductSettings are copied out of the envelope into the returned
            // model.
            return new Overlays
            {
                Settings = response.Data.Settings,
                ProductSettings = response.Data.ProductSettings
            };
        }

        /// <summary>
        /// Gets overlays for a given product
        /// </summary>
        /// <param name="productName">The product name</param>
        /// <returns>The overlays for a given product</returns>
        public ProductOverlays GetAllOverlaysByProduct(string productName)
        {
            // The product name goes to the URI builder unchanged. The envelope key for this call
            // is "get_product_overlays_settings".
            var response = ForwardGet<RawProductOverlaysResponse>(
                OldGGEndpoints.GetOverlayProductUri(productName),
                $"Get overlays for product '{productName}'");

            return new ProductOverlays
            {
                Settings = response.Data.Settings,
                SubAppOverlaysEnabled = response.Data.SubAppOverlaysEnabled
            };
        }

        /// <summary>
        /// Updates multiple overlays for a given product
        /// </summary>
        /// <param name="productName">The product name</param>
        /// <param name="payload">The payload</param>
        public void UpdateOverlayByProduct(string productName, OverlaySettingsPayload payload)
        {
            // Sends the whole payload to the product-level URI, while UpdateOverlayByName targets
            // the URI of a single overlay.
            ForwardPut(
                OldGGEndpoints.GetOverlayProductUri(productName),
                payload,
                $"Update overlays for product '{productName}'");
        }

        /// <summary>
        /// Updates an overlay
        /// </summary>
        /// <param name="productName">The product name</param>
        /// <param name="overlayName">The overlay name</param>
        /// <param name="payload">The payload</param>
        public void UpdateOverlayByName(string productName, string overlayName, OverlaySettingsPayload payload)
        {
            ForwardPut(
                OldGGEndpoints.GetOverlayUri(productName, overlayName),
                payload,
                $"Update overlay '{overlayName}' for product '{productName}'");
        }

        /// <summary>
        /// Show an overlay
        /// </summary>
        /// <param name="productName">The product name</param>
        /// <param name="overlayName">The overlay name</param>
        /// <param name="payload">The payload</param>
        public void ShowOverlayByName(string productName, string overlayName, ShowOverlayPayload payload)
        {
            // No response body is used for show requests; success is judged only by the status
            // code.
            ForwardPost(
                OldGGEndpoints.GetShowOverlayUri(productName, overlayName),
                payload,
                $"Show overlay '{overlayName}' for product '{productName}'");
        }

        /// <summary>
        /// Show a feedback overlay
        /// </summary>
        /// <param name="productName">The product name</param>
        /// <param name="overlayName">The overlay name</param>
        /// <param name="payload">The payload</param>
        public void ShowFeedbackOverlayByName(string productName, string overlayName, ShowFeedbackOverlayPayload payload)
        {
            ForwardPost(
                OldGGEndpoints.GetShowFeedbackOverlayUri(productName, overlayName),
                payload,
                $"Show feedback overlay '{overlayName}' for product '{productName}'");
        }

        /// <summary>
        /// Sends an Http GET to Old GG and deserializes the response envelope.
        /// </summary>
        private TResponse ForwardGet<TResponse>(string endpoint, string actionDescription)
        {
            // Thrown before the try block, so this case is logged once here and not again by the
            // catch below.
            if (!TryResolveOldGGClient(out var ggClient) || ggClient == null)
            {
                var message = "Old GG is not running or unreachable.";
                _logger.Error(message);
                throw new InvalidOperationException(message);
            }

            try
            {
                // The endpoint is a relative URI, so the address it resolves to depends on the
                // client returned by the repository.
                var response = ggClient.GetAsync(new Uri(endpoint, UriKind.Relative)).Result;
                var responseContent = response.Content.ReadAsStringAsync().Result;

                // The body is read before the status check so that it can be included in the log
                // entry and the exception message.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay GET request: {actionDescription}. Body: {responseContent}");
                    // This exception is caught by the catch below, so a failed status is logged
                    // twice: once here with the body, and once with the exception.
                    throw new HttpRequestException($"Old GG returned {(int)response.StatusCode} for GET {endpoint}: {responseContent}");
                }

                // Uses default serializer options, so JSON names must match the property names
                // exactly in case unless the types carry their own attributes. A body of the JSON
                // literal null deserializes to null and is rejected below.
                var typedResponse = JsonSerializer.Deserialize<TResponse>(responseContent);
                if (typedResponse == null)
                {
                    _logger.Error($"Failed to deserialize overlay GET response into {typeof(TResponse).Name}: {actionDescription}. Body: {responseContent}");
                    throw new JsonException($"Failed to deserialize response into {typeof(TResponse).Name}.");
                }

                return typedResponse;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error while forwarding overlay GET request to old GG: {actionDescription}");
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Sends an Http PUT to Old GG with a JSON body.
        /// </summary>
        private void ForwardPut(string endpoint, object payload, string actionDescription)
        {
            if (!TryResolveOldGGClient(out var ggClient) || ggClient == null)
            {
                var message = "Old GG is not running or unreachable.";
                _logger.Error(message);
                throw new InvalidOperationException(message);
            }

            try
            {
                var json = JsonSerializer.Serialize(payload);
                // The content is disposed when execution leaves the try block, after the request
                // has completed.
                using var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = ggClient.PutAsync(new Uri(endpoint, UriKind.Relative), content).Result;
                var responseContent = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay PUT request: {actionDescription}. Body: {responseContent}");
                    throw new HttpRequestException($"Old GG returned {(int)response.StatusCode} for PUT {endpoint}: {responseContent}");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error while forwarding overlay PUT request to old GG: {actionDescription}");
                throw;
            }
        }

        /// <summary>
        /// Sends an Http POST to Old GG with an optional JSON body.
        /// </summary>
        private void ForwardPost(string endpoint, object? payload, string actionDescription)
        {
            if (!TryResolveOldGGClient(out var ggClient) || ggClient == null)
            {
                var message = "Old GG is not running or unreachable.";
                _logger.Error(message);
                throw new InvalidOperationException(message);
            }

            try
            {
                HttpContent? content = null;
                // A null payload sends the POST with no body at all.
                if (payload != null)
                {
                    var json = JsonSerializer.Serialize(payload);
                    content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                try
                {
                    var response = ggClient.PostAsync(new Uri(endpoint, UriKind.Relative), content).Result;
                    var responseContent = response.Content.ReadAsStringAsync().Result;

                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay POST request: {actionDescription}. Body: {responseContent}");
                        throw new HttpRequestException($"Old GG returned {(int)response.StatusCode} for POST {endpoint}: {responseContent}");
                    }
                }
                finally
                {
                    // The finally block releases the content even when a non-success status
                    // throws.
                    content?.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error while forwarding overlay POST request to old GG: {actionDescription}");
                throw;
            }
        }

        /// <summary>
        /// Returns false with a null client in two cases. Either the sub-app is not running, which
        /// is logged at debug level, or the repository has no client for it, which is logged as an
        /// error. Callers then log again and throw.
        /// </summary>
        private bool TryResolveOldGGClient(out IGGHttpClient? ggClient)
        {
            ggClient = null;
            if (!_subAppsService.IsSubAppRunning(Constants.SubApps.OLD_GG))
            {
                _logger.Debug("Old GG is not running, overlay notification request forwarding aborted.");
                return false;
            }

            IGGHttpClient? httpClient = _httpClientRepository.Resolve(Constants.SubApps.OLD_GG);
            if (httpClient == null)
            {
                _logger.Error("GG Http client is null when trying to send overlay notification request.");
                return false;
            }

            ggClient = httpClient;
            return true;
        }

        /// <summary>
        /// Wire envelope returned by Old GG when getting all overlays.
        /// </summary>
        private sealed record RawOverlaysResponse
        {
            /// <summary>
            /// Maps the JSON envelope key to Data. The default new() instance keeps Data non-null
            /// when the key is absent.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("get_overlay_settings")]
            public OverlaySettingsData Data { get; set; } = new();
        }

        /// <summary>
        /// Wire envelope returned by Old GG when getting the overlays of a product.
        /// </summary>
        private sealed record RawProductOverlaysResponse
        {
            /// <summary>
            /// Follows the same pattern as the all-overlays envelope, but ProductOverlays is used
            /// directly as the wire type. The caller therefore copies its two properties into a new
            /// instance.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("get_product_overlays_settings")]
            public ProductOverlays Data { get; set; } = new();
        }
    }
}
