/*
 * Resolves the app's active locale code and serves localized strings from a JSON file for that
 * locale. The stored "locale" setting is matched against a fixed table of supported codes.
 * "system_default" or an unknown code falls back to a code derived once from the installed UI
 * culture. Text lookups go through GetAllLocalizedText, which loads localization/<locale>.json
 * under the install path and caches the parsed document per locale under a lock. It hands out
 * independent copies of that cache. The constructor also subscribes to setting changes, so a
 * change to "locale" is broadcast to all connection groups.
 */
using GG.Models.Eventing;
using GG.Models.Locales;
using GG.Models.WebSocket.Events;
using GG.Services.ApplicationConfiguration;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using SteelSeries.GG.Logging;
using System.IO.Abstractions;
using System.Text.Json;

namespace GG.Services.Locales
{
    public class LocalesService : ILocalesService
    {
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Computed once in the constructor, so a change to the OS UI culture while the app is
        /// running is not picked up here.
        /// </summary>
        private readonly String _systemDefaultLocale;

        /// <summary>
        /// Cached parse of the last loaded locale file. It is replaced and disposed only inside the
        /// lock and never handed out directly; callers get copies that they dispose.
        /// </summary>
        private JsonDocument? _localizedDocument;
        /// <summary>
        /// Locale code the cache belongs to. It is set even when loading failed, so a failed locale
        /// keeps its empty document until the locale setting changes.
        /// </summary>
        private string? _lastLoaded;
        /// <summary>
        /// Serializes the cache check, the file load and the copy in GetAllLocalizedText, so
        /// concurrent callers never see a half-replaced document.
        /// </summary>
        private readonly object _fileLoadLock = new();

        private sealed record LocaleInfo
        {
            public required string Iso { get; init; }
            public required string LanguageLocaleString { get; init; }
        }

        /// <summary>
        /// Supported locales, in the order GetAllLocales lists them. Iso is both the value stored
        /// in the "locale" setting and the JSON file name. LanguageLocaleString is a dotted key
        /// that GetLocalizedText resolves to the language's display name.
        /// </summary>
        private static readonly IReadOnlyList<LocaleInfo> s_locales = new List<LocaleInfo>()
        {
            new LocaleInfo() { Iso = "en_US", LanguageLocaleString = "nativeLanguage.language.en_US" },
            new LocaleInfo() { Iso = "ru_RU", LanguageLocaleString = "nativeLanguage.language.ru_RU" },
            new LocaleInfo() { Iso = "fr", LanguageLocaleString = "nativeLanguage.language.fr" },
            new LocaleInfo() { Iso = "de", LanguageLocaleString = "nativeLanguage.language.de" },
            new LocaleInfo() { Iso = "es", LanguageLocaleString = "nativeLanguage.language.es" },
            new LocaleInfo() { Iso = "zh_hans", LanguageLocaleString = "nativeLanguage.language.zh_hans" },
            new LocaleInfo() { Iso = "zh_hant", LanguageLocaleString = "nativeLanguage.language.zh_hant" },
            new LocaleInfo() { Iso = "ko", LanguageLocaleString = "nativeLanguage.language.ko" },
            new LocaleInfo() { Iso = "ja", LanguageLocaleString = "nativeLanguage.language.ja" },
            new LocaleInfo() { Iso = "it", LanguageLocaleString = "nativeLanguage.language.it" },
            new LocaleInfo() { Iso = "pt_br", LanguageLocaleString = "nativeLanguage.language.pt_br" },
            new LocaleInfo() { Iso = "pt", LanguageLocaleString = "nativeLanguage.language.pt" },
            new LocaleInfo() { Iso = "zh_HK", LanguageLocaleString = "nativeLanguage.language.zh_HK" }
        }.AsReadOnly();

        /// <summary>
        /// Initialize a new locale service.
        /// </summary>
        /// <param name="fileSystem">The filesystem access object</param>
        /// <param name="applicationSettingsService">The application settings service. This is used to determine the currently set locale.</param>
        /// <param name="applicationConfigurationService">The application configuration service.</param>
        /// <param name="eventManagerService">to be notified about language change</param>
        /// <param name="cultureProvider">(mockable) wrapper around <see cref="System.Globalization.CultureInfo.InstalledUICulture"/></param>
        public LocalesService(IFileSystem fileSystem, IApplicationSettingsService applicationSettingsService, IApplicationConfigurationService applicationConfigurationService, IEventManagerService eventManagerService, ICultureProvider cultureProvider, ILogger logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            ArgumentNullException.ThrowIfNull(eventManagerService);
            ArgumentNullException.ThrowIfNull(cultureProvider);
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _systemDefaultLocale = ConvertCultureToLocale(cultureProvider.InstalledUICulture);

            // The handler captures eventManagerService, which is not kept in a field. Only the
            // "locale" key triggers the broadcast; every other setting change is ignored.
            _applicationSettingsService.SettingChanged += (sender, e) =>
            {
                if (e.Key == "locale")
                {
                    //Make sure everybody know about language change, to update UI accordingly
                    eventManagerService.SendMessage(LocaleChangedMessage.Build(), ConnectionGroup.All);
                }
            };
        }


        /// <summary>
        /// Maps a culture to one of the table's codes, mostly by its two-letter language. For
        /// example, fr-CA gives "fr", pt-PT gives "pt", and an unlisted language such as nl gives
        /// "en_US".
        /// </summary>
        private static string ConvertCultureToLocale(System.Globalization.CultureInfo cultureInfo)
        {
            switch (cultureInfo.TwoLetterISOLanguageName)
            {
                case "en":
                    return "en_US";
                case "ru":
                    return "ru_RU";
                case "fr":
                    return "fr";
                case "de":
                    return "de";
                case "es":
                    return "es";
                case "zh":
                    // Checked before the parent test so Hong Kong gets its own code. Other Chinese
                    // cultures split by their script parent: zh-TW, under zh-Hant, gives
                    // "zh_hant", and zh-CN gives "zh_hans".
                    if (cultureInfo.Name == "zh-HK")
                        return "zh_HK";
                    if (cultureInfo.Parent.Name == "zh-Hant")
                        return "zh_hant";
                    return "zh_hans";
                case "ko":
                    return "ko";
                case "ja":
                    return "ja";
                case "it":
                    return "it";
                case "pt":
                    if (cultureInfo.Name == "pt-BR")
                        return "pt_br";
                    return "pt";
                default:
                    return "en_US";
            }
        }

        #region Locales

        /// <summary>
        /// Gets the current locale
        /// </summary>
        /// <returns>The current locale</returns>
        public string GetLocale()
        {
            // The lookup below is an exact, case-sensitive match against the table, so "EN_US"
            // would be logged as unknown and fall back to the system default.
            string localeString = _applicationSettingsService.GetString("locale");
            if (localeString == "system_default")
            {
                return GetSystemDefaultLocale();
            }

            var locale = s_locales
                .FirstOrDefault(l => l.Iso == localeString);

            if (locale == null)
            {
                _logger.Error($"unknown locale '{localeString}', falling back to system default");
                return GetSystemDefaultLocale();
            }

            return locale.Iso;
        }

        public IEnumerable<Locale> GetAllLocales()
        {
            // Yields 14 entries: a "system_default" entry first, then the 13 table entries. Each
            // name is looked up in the current locale, and a missing key leaves the key text
            // itself as the name.
            return s_locales.Select(
                locale => new Locale() { Iso = locale.Iso, Language = GetLocalizedText(locale.LanguageLocaleString) })
                .Prepend(new Locale() { Iso = "system_default", Language = GetLocalizedText("main.language.systemDefault") });
        }

        public string GetSystemDefaultLocale()
        {
            return _systemDefaultLocale;
        }
        #endregion

        #region Localized Text

        public JsonDocument GetAllLocalizedText()
        {
            lock (_fileLoadLock)
            {
                // Read inside the lock so the cache check and the load both use the same locale,
                // even if the setting changes on another thread.
                var foundLocale = GetLocale();
                try
                {
                    // Returns a fresh parse of the cached text because JsonDocument is disposable.
                    // The caller can dispose its copy without invalidating the cache.
                    if (_lastLoaded == foundLocale && _localizedDocument is not null)
                        return JsonDocument.Parse(_localizedDocument.RootElement.GetRawText());

                    string searchPath = Path.Combine(_applicationConfigurationService.InstallPath, "localization", foundLocale + ".json");

                    using (var localeFile = _fileSystem.File.OpenRead(searchPath))
                    {
                        // The field is cleared before parsing so that, if Parse throws, the catch
                        // block does not dispose the same document a second time.
                        _localizedDocument?.Dispose();
                        _localizedDocument = null;
                        _localizedDocument = JsonDocument.Parse(localeFile);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"error loading locale {foundLocale}: {e.Message}");

                    _localizedDocument?.Dispose();
                    // Any failure, such as a missing file or malformed JSON, leaves an empty
                    // object. Later lookups then fail key by key and return the key itself.
                    _localizedDocument = JsonDocument.Parse("{}");
                }

                _lastLoaded = foundLocale;

                return JsonDocument.Parse(_localizedDocument.RootElement.GetRawText());
            }
        }

        public string GetLocalizedText(string key)
        {
            try
            {
                // Disposed at the end of the call. The cache is unaffected because this is a
                // separate copy.
                using var localDict = GetAllLocalizedText();
                var currentElement = localDict.RootElement;
                // The key is walked under a root "locale" object. For example,
                // "main.language.systemDefault" reads locale, then main, then language, then
                // systemDefault.
                foreach (var part in key.Split('.').Prepend("locale"))
                {
                    if (currentElement.ValueKind != JsonValueKind.Object)
                        throw new ArgumentException("locale path contains a non-object part");
                    // GetProperty throws for a missing name, and that exception lands in the catch
                    // below.
                    currentElement = currentElement.GetProperty(part);
                }
                if (currentElement.ValueKind == JsonValueKind.String)
                    return currentElement.GetString()!;
                throw new ArgumentException("final locale path part not a string");
            }
            catch (Exception e)
            {
                _logger.Error($"error getting localized text `{key}`: {e.Message}");
                // Falls back to the key itself, so the UI shows the raw key instead of failing.
                return key;
            }
        }
        #endregion
    }
}
