/*
 * Keeps fallback audio settings for each supported device role in a key-value store and exposes
 * them as typed properties and lists. The constructor reads three on/off flags once and caches
 * them in fields. Their setters write to the store only when the value changes, and two of them
 * then raise a change event. Device lists, excluded device lists and excluded hardware ids are
 * stored per role as a JSON object with a "devices" array, under keys built from the role name,
 * and all of them go through GetEntries and SetEntries. The last selected device for a role is
 * split over three keys and partly cached in memory. Every public per-role method first checks the
 * role against five allowed roles.
 */
using System.Linq;
using ArgumentNullException = System.ArgumentNullException;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using EventArgs = System.EventArgs;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

namespace QuaraTix.Services.Fallback.SettingRepository
{
    public class FallbackSettingRepository : IFallbackSettingRepository
    {
        private const string IsFallbackEnabledKey = "IS_FALLBACK_ENABLED";
        private const string IsSteelseriesWirelessTriggerEnabledKey = "IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED";
        private const string IsFallbackOnRebootEnabledKey = "IS_FALLBACK_ON_REBOOT_ENABLED";

        /// <summary>
        /// Roles accepted by Validate; any other DeviceRole makes every public per-role method
        /// throw ArgumentException before it touches storage.
        /// </summary>
        private static readonly DeviceRole[] _validRoles =
        {
            DeviceRole.Media,
            DeviceRole.ChatRender,
            DeviceRole.Game,
            DeviceRole.ChatCapture,
            DeviceRole.Aux
        };

        private readonly IKeyValueService _keyValueService;
        private readonly ILogger _logger;
        /// <summary>
        /// Cached copies of the three flags; this class reads them from the store only in the
        /// constructor, and after that only its own setters change them.
        /// </summary>
        private bool _isEnabled;
        private bool _isWirelessTriggerEnabled;
        private bool _isFallbackOnRebootEnabled;

        /// <summary>
        /// Per-role cache of last selected devices; only SetLastSelectedDevice adds entries, so it
        /// starts empty even when values already exist in storage.
        /// </summary>
        private readonly Dictionary<DeviceRole, LastSelectedDevice> _lastSelectedDevices = new Dictionary<DeviceRole, LastSelectedDevice>();

        public event EventHandler FallbackEnableStateChanged;

        public event EventHandler FallbackWirelessTriggerEnableStateChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Assigning the current value returns early, so it causes no store write and no
                // event.
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                // bool.ToString() writes "True" or "False"; the constructor's upper-case
                // comparison with "TRUE" reads either spelling back correctly.
                _keyValueService.Update(IsFallbackEnabledKey, value.ToString());
                // Raised after the field and the store are updated, so handlers that read
                // IsEnabled see the new value.
                FallbackEnableStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsWirelessTriggerEnabled
        {
            get => _isWirelessTriggerEnabled;
            set
            {
                if (value == _isWirelessTriggerEnabled)
                {
                    return;
                }

                _isWirelessTriggerEnabled = value;
                _keyValueService.Update(IsSteelseriesWirelessTriggerEnabledKey, value.ToString());
                FallbackWirelessTriggerEnableStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsFallbackOnRebootEnabled
        {
            get => _isFallbackOnRebootEnabled;
            set
            {
                if (value == _isFallbackOnRebootEnabled)
                {
                    return;
                }

                _isFallbackOnRebootEnabled = value;
                // Unlike the other two flags, this one raises no event when it changes.
                _keyValueService.Update(IsFallbackOnRebootEnabledKey, value.ToString());
            }
        }


        public FallbackSettingRepository(IKeyValueService keyValueService, ILogger logger)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // A missing setting yields null through ?., which is not equal to "TRUE", so an absent
            // key defaults to false; stored text other than a case-insensitive "true" is also
            // false.
            _isEnabled = _keyValueService.GetSetting(IsFallbackEnabledKey)?.Value.ToUpperInvariant() == "TRUE";
            _isWirelessTriggerEnabled =
                _keyValueService.GetSetting(IsSteelseriesWirelessTriggerEnabledKey)?.Value.ToUpperInvariant() == "TRUE";
            _isFallbackOnRebootEnabled = _keyValueService.GetSetting(IsFallbackOnRebootEnabledKey)?.Value.ToUpperInvariant() == "TRUE";
        }

        public void SetFallbackDevices(DeviceRole role, List<string> devices)
        {
            // Both checks run before any write, so an unsupported role or a null list throws and
            // leaves storage untouched.
            Validate(role);
            Validate(devices);

            // The given list replaces the stored one wholesale, and an empty list is stored as an
            // empty JSON array rather than removing the key; SetEntries logs and swallows errors,
            // so callers get no failure signal.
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

            // Validate sits outside the try, so a bad role still throws; only storage or JSON
            // errors become a logged empty list.
            try
            {
                return GetEntries(GetFallbackDevicesPersistenceKey(role));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Cannot get fallback devices for role: {role}");
                return new List<string>();
            }
        }

        public List<string> GetFallbackExcludedDevices(DeviceRole role)
        {
            Validate(role);

            try
            {
                return GetEntries(GetFallbackExcludedDevicesPersistenceKey(role));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Cannot get fallback excluded devices for role: {role}");
                return new List<string>();
            }
        }

        public LastSelectedDevice GetLastSelectedDevice(DeviceRole role)
        {
            Validate(role);

            // On a cache miss, each call builds a new object from the three stored keys without
            // caching it; a field is null when its key is missing.
            if (!_lastSelectedDevices.TryGetValue(role, out var lastSelectedDevice))
            {
                lastSelectedDevice = new LastSelectedDevice();

                lastSelectedDevice.MmDeviceId = _keyValueService.GetSetting(GetLastSelectedDeviceIdPersistenceKey(role))?.Value;
                lastSelectedDevice.HardwareId = _keyValueService.GetSetting(GetLastSelectedDeviceHwidPersistenceKey(role))?.Value;
                lastSelectedDevice.DeviceName = _keyValueService.GetSetting(GetLastSelectedDeviceNamePersistenceKey(role))?.Value;
            }

            // On a cache hit the cached instance itself is returned, so later
            // SetLastSelectedDevice calls for that role change the object the caller already
            // holds.
            return lastSelectedDevice;
        }

        public void SetLastSelectedDevice(DeviceRole role, string deviceId, string hwid, string name)
        {
            Validate(role);

            // The first set for a role in this instance writes all three keys unconditionally,
            // because the cache has nothing to compare against.
            if (!_lastSelectedDevices.TryGetValue(role, out var lastSelectedDevice))
            {
                _keyValueService.Update(GetLastSelectedDeviceIdPersistenceKey(role), deviceId);
                _keyValueService.Update(GetLastSelectedDeviceHwidPersistenceKey(role), hwid);
                _keyValueService.Update(GetLastSelectedDeviceNamePersistenceKey(role), name);

                lastSelectedDevice = new LastSelectedDevice
                {
                    MmDeviceId = deviceId,
                    HardwareId = hwid,
                    DeviceName = name
                };
                _lastSelectedDevices[role] = lastSelectedDevice;

            }
            else
            {
                // Once a role is cached, each field is compared by string equality and only
                // changed fields are written; for example, a new name with the same id and hwid
                // causes exactly one Update call.
                if (deviceId != lastSelectedDevice.MmDeviceId)
                {
                    _keyValueService.Update(GetLastSelectedDeviceIdPersistenceKey(role), deviceId);

                    lastSelectedDevice.MmDeviceId = deviceId;
                }

                if (hwid != lastSelectedDevice.HardwareId)
                {
                    _keyValueService.Update(GetLastSelectedDeviceHwidPersistenceKey(role), hwid);

                    lastSelectedDevice.HardwareId = hwid;
                }

                if (name != lastSelectedDevice.DeviceName)
                {
                    _keyValueService.Update(GetLastSelectedDeviceNamePersistenceKey(role), name);

                    lastSelectedDevice.DeviceName = name;
                }
            }
        }

        public List<string> GetExcludedHwIds(DeviceRole role)
        {
            Validate(role);

            try
            {
                return GetEntries(GetFallbackExcludedHwIdsPersistenceKey(role));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Cannot get fallback excluded hwIds for role: {role}");
                return new List<string>();
            }
        }

        public void SetExcludedHwIds(DeviceRole role, List<string> hwIds)
        {
            Validate(role);
            Validate(hwIds);

            SetEntries(GetFallbackExcludedHwIdsPersistenceKey(role), hwIds);
        }

        public void StoreExcludedHwId(DeviceRole role, string hwId)
        {
            Validate(role);

            // Null, empty or whitespace ids are ignored without logging.
            if (string.IsNullOrWhiteSpace(hwId))
            {
                return;
            }

            try
            {
                var existingExcludedHwIds = GetEntries(GetFallbackExcludedHwIdsPersistenceKey(role));

                // List.Contains compares case-sensitively, so "abc" and "ABC" would both be
                // stored; an exact match returns without writing.
                if (existingExcludedHwIds.Contains(hwId))
                {
                    return;
                }

                // The new id is appended at the end, so the stored order is insertion order.
                existingExcludedHwIds.Add(hwId);
                SetEntries(GetFallbackExcludedHwIdsPersistenceKey(role), existingExcludedHwIds);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot store excluded hwId");
            }
        }

        public void RemoveExcludedHwId(DeviceRole role, string hwId)
        {
            Validate(role);

            if (string.IsNullOrWhiteSpace(hwId))
            {
                return;
            }

            try
            {
                var existingExcludedHwIds = GetEntries(GetFallbackExcludedHwIdsPersistenceKey(role));

                // List.Remove drops only the first matching entry and returns false when there is
                // none, so the store is rewritten only when something was removed.
                if (existingExcludedHwIds.Remove(hwId))
                {
                    SetEntries(GetFallbackExcludedHwIdsPersistenceKey(role), existingExcludedHwIds);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot remove excluded hwId");
            }
        }

        private List<string> GetEntries(string key)
        {
            // A missing setting and an empty value both yield an empty list without calling the
            // JSON parser.
            var deviceList = _keyValueService.GetSetting(key)?.Value ?? string.Empty;

            if (string.IsNullOrEmpty(deviceList))
            {
                return new List<string>();
            }

            // Expects an object such as {"devices":["a","b"]}; malformed JSON throws here, and the
            // public callers catch and log it.
            var list = JsonConvert.DeserializeObject<FallbackList>(deviceList);

            // The JSON literal null, or an object without a devices property, gives null here,
            // which becomes an empty list.
            return list?.Devices ?? new List<string>();
        }

        private void SetEntries(string key, List<string> entries)
        {
            try
            {
                var list = new FallbackList
                {
                    Devices = entries
                };
                // The JsonProperty attribute makes this produce {"devices":[...]}; the public
                // setters reject a null list before it gets here.
                _keyValueService.Update(key, JsonConvert.SerializeObject(list));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Something went wrong when trying to update fallback devices db field");
            }
        }

        private static void Validate(DeviceRole role)
        {
            // This Contains is the LINQ extension over the array and uses the enum's default
            // equality.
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

        private static string GetFallbackDevicesPersistenceKey(DeviceRole role)
        {
            // All per-role keys start with the role's upper snake case form; if that form were
            // GAME, this key would be GAME_FALLBACK_DEVICES.
            return role.ToUpperSnakeCase() + "_FALLBACK_DEVICES";
        }

        private static string GetFallbackExcludedDevicesPersistenceKey(DeviceRole role)
        {
            return role.ToUpperSnakeCase() + "_FALLBACK_EXCLUDED_DEVICES";
        }

        private static string GetFallbackExcludedHwIdsPersistenceKey(DeviceRole role)
        {
            return role.ToUpperSnakeCase() + "_FALLBACK_EXCLUDED_HWID";
        }

        private static string GetLastSelectedDeviceIdPersistenceKey(DeviceRole role)
        {
            // The device id key has no suffix, while the hwid and name keys add _HWID and _NAME,
            // so each role uses three keys that share the LAST_SELECTED_ prefix.
            return "LAST_SELECTED_" + role.ToUpperSnakeCase();
        }

        private static string GetLastSelectedDeviceHwidPersistenceKey(DeviceRole role)
        {
            return "LAST_SELECTED_" + role.ToUpperSnakeCase() + "_HWID";
        }

        private static string GetLastSelectedDeviceNamePersistenceKey(DeviceRole role)
        {
            return "LAST_SELECTED_" + role.ToUpperSnakeCase() + "_NAME";
        }

        /// <summary>
        /// Fixes the stored JSON shape; changing the "devices" property name would make lists
        /// written earlier deserialize without it and read back as empty.
        /// </summary>
        internal class FallbackList
        {
            [JsonProperty("devices")]
            public List<string> Devices { get; set; }
        }
    }
}
