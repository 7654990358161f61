/*
 * Holds the localized texts GG serves and refreshes them when GG's locale setting changes. The
 * constructor fetches the texts once with a blocking HTTP call. Register must be called before
 * locale changes are followed, and Unregister stops that. On an app-setting event whose key is
 * locale, the texts are fetched again and replaced as a whole, and then GgLocaleChanged is raised
 * with the new ISO code. A failed fetch, or a missing client, leaves an empty LocalizationKeys in
 * place, and the getters reach its contents only through null-conditional access.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using QuaraTix.Logging;
using QuaraTix.Models.Events.GGAppSettingChanged;
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.Localization;
using QuaraTix.Models.Socket;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Models.Localization.QuaraTix;

namespace QuaraTix.Services.GGLocalization
{
    /// <inheritdoc />
    public class GGLocalizationService : IGGLocalizationService
    {
        private const string GgLocaleUri = "/locale";

        private const string EventAppSettingChanged = "EVENT_APP_SETTING_CHANGED";

        private readonly ILogger _logger;

        private readonly IGGWebSocketService _ggWebSocketService;

        private readonly IHttpClientRepository _httpClientRepository;

        /// <inheritdoc />
        public event EventHandler<GgLocaleEventArgs> GgLocaleChanged;

        /// <summary>
        /// This reference is replaced as a whole on each refresh and never mutated in place here.
        /// </summary>
        private LocalizationKeys _localizationTexts = new();

        /// <inheritdoc />
        public GGLocalizationService(ILogger logger, IGGWebSocketService ggWebSocketService, IHttpClientRepository httpClientRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));

            // Runs in the constructor, so creating the service blocks until GG answers or the
            // request fails.
            _localizationTexts = GetLocalizationTextsFromGG();
        }

        /// <inheritdoc />
        public void Register()
        {
            using (_logger.TimeAnalysis())
            {
                // The handler takes effect here, not on construction.
                _ggWebSocketService.RegisterEvent<JObject>(EventAppSettingChanged, OnGgWebSocketAppSettingChangedEventHandler);
            }
        }

        /// <inheritdoc />
        public void Unregister()
        {
            using (_logger.TimeAnalysis())
            {
                _ggWebSocketService.UnregisterEvent(EventAppSettingChanged);
            }
        }

        /// <inheritdoc />
        public string CurrentGGLocale => _localizationTexts?.Locale?.Iso;

        /// <inheritdoc />
        public CommonLocalizations Common => _localizationTexts?.Locale?.Common;

        /// <inheritdoc />
        public QuaratixLocalizations Quaratix => _localizationTexts?.Locale?.Quaratix;

        #region Private methods

        private LocalizationKeys GetLocalizationTextsFromGG()
        {
            // This default is returned when the client is missing, the status is not success, or
            // the request throws.
            var getLocalizationTextsFromGG = new LocalizationKeys();

            try
            {
                var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
                if (httpClient != null)
                {
                    // .Result blocks the calling thread until the request completes. An exception
                    // arrives wrapped in an AggregateException, which the general catch below
                    // still logs.
                    var response = httpClient.GetAsync(new Uri(GgLocaleUri, UriKind.Relative)).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // A body of "null" would store null here, which is why Common and
                        // Quaratix use null-conditional access.
                        getLocalizationTextsFromGG = JsonConvert.DeserializeObject<LocalizationKeys>(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get actions localization keys from GG");
            }
            return getLocalizationTextsFromGG;
        }

        private void OnGgWebSocketAppSettingChangedEventHandler(object data)
        {
            if (data is JObject jData)
            {
                GGAppSettingChanged appSettings;

                try
                {
                    appSettings = jData.ToObject<GGAppSettingChanged>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }

                // Other setting keys are ignored. The comparison is exact and case-sensitive.
                if (appSettings.Key == "locale")
                {
                    _localizationTexts = GetLocalizationTextsFromGG();
                    // Raised after the new texts are stored, so handlers that read CurrentGGLocale
                    // or the getters see the refreshed values.
                    GgLocaleChanged?.Invoke(this, new GgLocaleEventArgs(CurrentGGLocale));
                }

                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }
        #endregion
    }
}
