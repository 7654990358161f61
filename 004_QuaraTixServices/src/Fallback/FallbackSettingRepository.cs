/*
 * Persists fallback settings through a key-value store. Four boolean flags are cached in fields
 * and loaded once in the constructor; each setter writes back only when the value changes.
 * Per-role lists of fallback and excluded device ids are stored as JSON and read from the store on
 * every call. The last selected device id per role is cached in a dictionary once it has been set.
 * Every role-taking method first checks the role against five supported roles, and store keys are
 * built from the role name in upper snake case.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;


namespace QuaraTix.Services.Fallback
{
    public class FallbackSettingRepository : IFallbackSettingRepository
    {
        /// <summary>
        /// Flag values are written with bool.ToString(), giving "True" or "False", and are compared
        /// case-insensitively against "TRUE" when loaded.
        /// </summary>
        private const string IS_FALLBACK_ENABLED = "IS_FALLBACK_ENABLED";
        private const string IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED = "IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED";
        private const string IS_FALLBACK_ON_REBOOT_ENABLED = "IS_FALLBACK_ON_REBOOT_ENABLED";
        private const string IS_FALLBACK_LINK_ALL_ENABLED = "IS_FALLBACK_LINK_ALL_ENABLED";

        private readonly IKeyValueService _keyValueService;
        private readonly ILogger _logger;

        private bool _isEnabled;
        private bool _isWirelessTriggerEnabled;
        private bool _isFallbackOnRebootEnabled;
        private bool _isFallbackLinkAllEnabled;

        bool IFallbackSettingRepository.IsEnabled
        {

            get => _isEnabled;
            set
            {
                // Writing only on change means that assigning the same value repeatedly never
                // touches the store.
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    _keyValueService.Update(IS_FALLBACK_ENABLED, value.ToString());
                }
            }
        }

        bool IFallbackSettingRepository.IsWirelessTriggerEnabled
        {
            get => _isWirelessTriggerEnabled;
            set
            {
                if (value != _isWirelessTriggerEnabled)
                {
                    _isWirelessTriggerEnabled = value;
                    _keyValueService.Update(IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED, value.ToString());
                }
            }
        }

        bool IFallbackSettingRepository.IsFallbackOnRebootEnabled
        {
            get => _isFallbackOnRebootEnabled;
            set
            {
                if (value != _isFallbackOnRebootEnabled)
                {
                    _isFallbackOnRebootEnabled = value;
                    _keyValueService.Update(IS_FALLBACK_ON_REBOOT_ENABLED, value.ToString());
                }
            }
        }

        bool IFallbackSettingRepository.IsFallbackLinkAllEnabled
        {
            get => _isFallbackLinkAllEnabled;
            set
            {
                if (value != _isFallbackLinkAllEnabled)
                {
                    _isFallbackLinkAllEnabled = value;
                    _keyValueService.Update(IS_FALLBACK_LINK_ALL_ENABLED, value.ToString());
                }
            }
        }

        /// <summary>
        /// Filled only by SetLastSelectedDeviceId; GetLastSelectedDeviceId falls back to the store
        /// for any role that has no entry here.
        /// </summary>
        private readonly Dictionary<DeviceRole, string> _lastSelectedDevices = new();
        /// <summary>
        /// The only roles Validate accepts; any other DeviceRole throws ArgumentException.
        /// </summary>
        private static readonly DeviceRole[] _validRoles = new[]
        {
            DeviceRole.Multimedia,
            DeviceRole.Communication,
            DeviceRole.Game,
            DeviceRole.GameVoiceTranscription,
            DeviceRole.GameChat
        };

        public FallbackSettingRepository(IKeyValueService keyValueService, ILogger logger)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // A missing setting yields null and therefore false, and any stored text other than
            // "true" in some casing is also read as false.
            _isEnabled = _keyValueService.GetSetting(IS_FALLBACK_ENABLED)?.Value.ToUpperInvariant() == "TRUE";
            _isWirelessTriggerEnabled = _keyValueService.GetSetting(IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED)?.Value.ToUpperInvariant() == "TRUE";
            _isFallbackOnRebootEnabled = _keyValueService.GetSetting(IS_FALLBACK_ON_REBOOT_ENABLED)?.Value.ToUpperInvariant() == "TRUE";
            _isFallbackLinkAllEnabled = _keyValueService.GetSetting(IS_FALLBACK_LINK_ALL_ENABLED)?.Value.ToUpperInvariant() == "TRUE";
        }

        public void SetFallbackDevices(DeviceRole role, List<string> devices)
        {
            Validate(role);
            Validate(devices);

            SetEntries(GetFallbackDevicesPersistenceKey(role), devices);
        }

        public void SetExcludedDevices(DeviceRole role, List<string> devices)
        {
            Validate(role);
            Validate(devices);

            SetEntries(GetFallbackExcludedDevicesPersistenceKey(role), devices);
        }


        public List<string> GetFallbackDevices(DeviceRole role)
        {
            Validate(role);

            return GetEntries(role, GetFallbackDevicesPersistenceKey(role));
        }

        public List<string> GetFallbackExcludedDevices(DeviceRole role)
        {
            Validate(role);

            return GetEntries(role, GetFallbackExcludedDevicesPersistenceKey(role));
        }

        public string GetLastSelectedDeviceId(DeviceRole role)
        {
            Validate(role);

            if (!_lastSelectedDevices.TryGetValue(role, out string id))
            {
                // The value read from the store is not added to the cache, so each call for an
                // uncached role reads the store again.
                id = _keyValueService
                    .GetSetting(GetLastSelectedDevicePersistenceKey(role))?
                    .Value;
            }

            return id;
        }
        
        public void SetLastSelectedDeviceId(DeviceRole role, string deviceId)
        {
            Validate(role);

            // curr is null for an uncached role. The first set after startup therefore writes even
            // if the store already holds the same id. Setting null on an uncached role is skipped,
            // because null equals curr.
            _lastSelectedDevices.TryGetValue(role, out var curr);

            if (deviceId != curr)
            {
                _keyValueService.Update(GetLastSelectedDevicePersistenceKey(role), deviceId);
                _lastSelectedDevices[role] = deviceId;
            }
        }

        private List<string> GetEntries(DeviceRole role, string key)
        {
            try
            {
                // A missing or empty setting gives an empty list without attempting to parse
                // anything.
                var strFallbackList = _keyValueService.GetSetting(key)?.Value ?? string.Empty;

                if (!string.IsNullOrEmpty(strFallbackList))
                {
                    // The stored shape is {"devices":[...]}. The JSON literal null, or a missing
                    // devices property, also falls through to an empty list.
                    var fallbackList = JsonConvert.DeserializeObject<FallbackList>(strFallbackList);

                    if (fallbackList is not null && fallbackList.Devices is not null)
                    {
                        return fallbackList.Devices;
                    }
                }
            }
            catch (Exception ex)
            {
                // Store or parse failures are logged and also produce an empty list, so callers
                // cannot tell missing data from unreadable data.
                _logger.Error(ex, $"Unable to get {key} for {role} VAD");
            }

            return new List<string>();
        }

        private void SetEntries(string key, List<string> entries)
        {
            try
            {
                // The caller's list is serialized as given, duplicates and order included.
                var fallbackList = new FallbackList { Devices = entries };
                _keyValueService.Update(key, JsonConvert.SerializeObject(fallbackList));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets no signal that nothing was
                // stored.
                _logger.Error(ex, "Something went wrong when trying to update fallback devices db field");
            }
        }

        private static void Validate(DeviceRole role)
        {
            if (!_validRoles.Contains(role))
            {
                throw new ArgumentException($"Fallback does not support {role} VAD", nameof(role));
            }
        }

        private static void Validate(List<string> devices)
        {
            if (devices is null)
            {
                throw new ArgumentNullException(nameof(devices));
            }
        }

        /// <summary>
        /// Key examples for role GameChat: "GAME_CHAT_FALLBACK_DEVICES",
        /// "GAME_CHAT_FALLBACK_EXCLUDED_DEVICES" and "LAST_SELECTED_GAME_CHAT".
        /// </summary>
        private static string GetFallbackDevicesPersistenceKey(DeviceRole role) =>
            $"{ToUpperSnakeCase(role)}_FALLBACK_DEVICES";

        private static string GetFallbackExcludedDevicesPersistenceKey(DeviceRole role) =>
            $"{ToUpperSnakeCase(role)}_FALLBACK_EXCLUDED_DEVICES";

        private static string GetLastSelectedDevicePersistenceKey(DeviceRole role) =>
            $"LAST_SELECTED_{ToUpperSnakeCase(role)}";

        private static string ToUpperSnakeCase(DeviceRole role) =>
            ToUpperSnakeCase(role.ToString());

        /// <summary>
        /// Inserts an underscore before every uppercase letter except one at the start, then
        /// uppercases the result, e.g. "GameVoiceTranscription" becomes "Game_Voice_Transcription"
        /// and then "GAME_VOICE_TRANSCRIPTION". The one-second regex timeout throws
        /// RegexMatchTimeoutException if exceeded.
        /// </summary>
        private static string ToUpperSnakeCase(string value) =>
            Regex.Replace(value, "(?<!^)([A-Z])", "_$1", RegexOptions.None, TimeSpan.FromSeconds(1))
                .ToUpperInvariant();

        /// <summary>
        /// JSON wrapper for the device lists; the property is named "devices" in the stored text.
        /// </summary>
        internal class FallbackList
        {
            [JsonProperty("devices")]
            public List<string> Devices { get; set; }
        }
    }
}
