/*
 * Keeps one ordered list of fallback audio devices per device role, stores each list's order and
 * excluded ids in a settings repository, and answers queries about position, exclusion, activity
 * and wireless state. The constructor rebuilds every list from the devices the audio information
 * service reports and reconciles them with the saved id lists. Saved ids that match no device are
 * dropped, devices not yet saved are appended with active ones first, and the saved order is then
 * applied. Later calls change the in-memory lists and write the new order or exclusion set back.
 * VoiceMonitoring holds capture devices, and the other roles hold render devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Fallback
{
    public class FallbackListManager : IFallbackListManager
    {
        private readonly ILogger _logger;
        private readonly IFallbackSettingRepository _fallbackSettingRepository;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IEngineCommunicationService _engineCommunicationService;

        /// <summary>
        /// These five roles are the only keys: Validate(role) rejects any other role and
        /// FallbackDeviceRoles exposes exactly these. A role's list object may be replaced (during
        /// reconciliation and in LinkAllRenderRoles), but keys are never added or removed.
        /// </summary>
        private readonly Dictionary<DeviceRole, List<FallbackDeviceData>> _fallbackLists = new()
        {
            { DeviceRole.Game, new List<FallbackDeviceData>() },
            { DeviceRole.Media, new List<FallbackDeviceData>() },
            { DeviceRole.VoiceMonitoring, new List<FallbackDeviceData>() },
            { DeviceRole.Communications, new List<FallbackDeviceData>() },
            { DeviceRole.SoundBoard, new List<FallbackDeviceData>() }
        };

        public FallbackListManager(ILogger logger, IFallbackSettingRepository fallbackSettingRepository, IAudioDevicesInformationService audioDevicesInformationService, IEngineCommunicationService engineCommunicationService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _fallbackSettingRepository = fallbackSettingRepository ?? throw new ArgumentNullException(nameof(fallbackSettingRepository));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));

            // Runs after every dependency is assigned because reconciliation reads the services
            // and the repository; repository exceptions raised here are not caught and escape the
            // constructor.
            CleanAndUpdateFallbackLists();
        }

        public IEnumerable<DeviceRole> FallbackDeviceRoles => _fallbackLists.Keys;

        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<FallbackDeviceData>>> GetFallbackLists()
        {
            // A new dictionary is built, so callers cannot add or remove roles, but each value
            // still refers to the live list and its mutable device objects.
            return _fallbackLists.ToDictionary(x => x.Key, x => x.Value.AsEnumerable());
        }

        public IEnumerable<FallbackDeviceData> GetFallbackDevices(DeviceRole role)
        {
            // No Validate call here: an unknown role throws KeyNotFoundException from the
            // dictionary indexer.
            return _fallbackLists[role];
        }

        public bool Exists(string deviceId)
        {
            try
            {
                // The id-only GetDevice returns null instead of throwing; any exception from the
                // lookup is also reported as false.
                return GetDevice(deviceId) is not null;
            }
            catch
            {
                return false;
            }
        }

        public IEnumerable<FallbackDeviceData> Exclude(DeviceRole role, string deviceId)
        {
            Validate(role, deviceId);
            var device = GetDevice(role, deviceId);

            // An already excluded device returns early, so the repository is not rewritten.
            if (device.IsExcluded == true)
            {
                return GetFallbackDevices(role);
            }

            device.IsExcluded = true;
            // Writes the whole set of excluded ids for this role, not just this device.
            UpdateExcludedList(role);

            return GetFallbackDevices(role);
        }

        public void IncludeDevice(DeviceRole role, string sourceDeviceId)
        {
            // An id missing from the role's list throws InvalidOperationException from GetDevice
            // before anything changes; the list order is untouched.
            var device = GetDevice(role, sourceDeviceId);
            device.IsExcluded = false;
            UpdateExcludedList(role);
        }

        public void PutDeviceOnTopOfActive(DeviceRole role, string deviceId)
        {
            Validate(role, deviceId);

            var device = GetDevice(role, deviceId);
            // The device is removed first so the search for the first active device and its index
            // ignore it. Example: [A active, B inactive, C active], moving B gives [A, C], the
            // first active is A at index 0, so the result is [B, A, C].
            _fallbackLists[role].Remove(device);
            var firstActiveDevice = GetActiveDevicesForRole(role).FirstOrDefault();

            if (firstActiveDevice is null)
            {
                // No active, non-excluded device remains, so the device goes to the end.
                _fallbackLists[role].Add(device);
            }
            else
            {
                _fallbackLists[role].Insert(_fallbackLists[role].IndexOf(firstActiveDevice), device);
            }

            UpdateFallbackList(role);
        }

        public void SetDevicePosition(DeviceRole role, string deviceId, int position)
        {
            Validate(role, deviceId);

            // The range is checked against the count including the device itself, so 0 to Count-1
            // is valid. Example: [A, B, C] with A moved to 2 becomes [B, C] after Remove, then [B,
            // C, A].
            if (position < 0 || position >= _fallbackLists[role].Count)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }

            var device = GetDevice(role, deviceId);
            if (_fallbackLists[role].IndexOf(device) != position)
            {
                _fallbackLists[role].Remove(device);
                _fallbackLists[role].Insert(position, device);
            }

            // The order is stored even when the position did not change.
            UpdateFallbackList(role);
        }

        public void SetDevicePositionToLast(DeviceRole role, string deviceId)
        {
            Validate(role, deviceId);

            var device = GetDevice(role, deviceId);
            _fallbackLists[role].Remove(device);
            _fallbackLists[role].Add(device);

            UpdateFallbackList(role);
        }

        public int GetDevicePosition(DeviceRole role, string id)
        {
            Validate(role, id);
            // The index counts every device in the role, including excluded and inactive ones.
            return _fallbackLists[role].IndexOf(GetDevice(role, id));
        }

        public FallbackDeviceData GetDeviceAtPosition(DeviceRole role, int position)
        {
            Validate(role);
            // Only the role is checked; an out-of-range position throws
            // ArgumentOutOfRangeException from the list indexer.
            return _fallbackLists[role][position];
        }

        public void AddDevice(string deviceId)
        {
            Validate(deviceId);

            // Throws before any list changes if the audio information service does not know the
            // id.
            var device = _audioDevicesInformationService.GetAudioDevice(deviceId) ?? throw new InvalidOperationException("Cannot add fallback device, device not found");
            var engineDeviceData = _engineCommunicationService.GetEngineDeviceData(deviceId);
            var roles = new List<DeviceRole>();
            // Capture devices join only VoiceMonitoring; any other data flow joins the four render
            // roles.
            if (device.DataFlow == DeviceDataFlow.Capture)
            {
                roles.Add(DeviceRole.VoiceMonitoring);
            }
            else
            {
                roles = _fallbackLists.Keys.Where(r => r != DeviceRole.VoiceMonitoring).ToList();
            }

            foreach (var role in roles)
            {
                // Each role gets its own object, so exclusion and order stay per role, while the
                // Set...State methods loop over all roles to keep the copies' shared flags in
                // step.
                var fallbackDevice = new FallbackDeviceData
                {
                    Id = deviceId,
                    Label = device.FriendlyName,
                    IsSteelseriesWirelessSupported = engineDeviceData.IsWirelessSteelseriesSupported,
                    IsSteelseriesWirelessConnected = engineDeviceData.IsWirelessSteelseriesConnected,
                    IsActive = _audioDevicesInformationService.IsActive(deviceId),
                    IsExcluded = false
                };

                _fallbackLists[role].Add(fallbackDevice);
                // The device is appended at the end of each role and that role's order is stored.
                UpdateFallbackList(role);
            }
        }

        public void SetDeviceActiveState(string id, bool isActive)
        {
            Validate(id);

            // An id may appear in several roles as separate objects, so each role's first match is
            // updated. Unknown ids are ignored, and nothing is written to the repository.
            foreach (var role in _fallbackLists.Keys)
            {
                var device = _fallbackLists[role].Find(x => x.Id == id);

                if (device is not null)
                {
                    device.IsActive = isActive;
                }
            }
        }

        public void SetWirelessDeviceConnectedState(string id, bool isConnected)
        {
            Validate(id);

            // Same per-role update as SetDeviceActiveState, for the wireless connected flag.
            foreach (var role in _fallbackLists.Keys)
            {
                var device = _fallbackLists[role].Find(x => x.Id == id);

                if (device is not null)
                {
                    device.IsSteelseriesWirelessConnected = isConnected;
                }
            }
        }

        public void SetWirelessDeviceSupportedState(string id, bool isSupported)
        {
            Validate(id);

            // Same per-role update, for the wireless supported flag.
            foreach (var role in _fallbackLists.Keys)
            {
                var device = _fallbackLists[role].Find(x => x.Id == id);

                if (device is not null)
                {
                    device.IsSteelseriesWirelessSupported = isSupported;
                }
            }
        }

        public bool GetWirelessDeviceSupportedState(string id)
        {
            Validate(id);
            // Reads the first match across roles, which relies on the Set...State methods having
            // kept the copies in step.
            var device = GetDevice(id) ?? throw new InvalidOperationException("Cannot get wireless device is supported state, device not found");
            return device.IsSteelseriesWirelessSupported;
        }

        public bool GetWirelessDeviceConnectedState(string id)
        {
            Validate(id);
            var device = GetDevice(id) ?? throw new InvalidOperationException("Cannot get wireless device is connected state, device not found");
            return device.IsSteelseriesWirelessConnected;
        }

        public bool IsDeviceExcluded(DeviceRole role, string deviceId)
        {
            Validate(role, deviceId);
            return GetDevice(role, deviceId).IsExcluded;
        }

        public void LinkAllRenderRoles(DeviceRole sourceRole)
        {
            // Every render role other than the source gets its list replaced; VoiceMonitoring and
            // the source itself are skipped.
            foreach (var role in _fallbackLists.Keys.Where(r => r != DeviceRole.VoiceMonitoring && r != sourceRole))
            {
                var fallbacks = new List<FallbackDeviceData>();
                foreach (var sourceDevice in _fallbackLists[sourceRole])
                {
                    // The empty with expression makes a copy of each record, so later per-role
                    // changes to flags such as IsExcluded do not affect the source role; order and
                    // exclusions are copied and then stored for each target role.
                    fallbacks.Add(sourceDevice with {});
                }
                _fallbackLists[role] = fallbacks;
                UpdateFallbackList(role);
                UpdateExcludedList(role);
            }
        }

        private void CleanAndUpdateFallbackLists()
        {
            foreach (var role in _fallbackLists.Keys)
            {
                // VoiceMonitoring is reconciled against capture devices, and every other role
                // against render devices.
                var dataFlow = role == DeviceRole.VoiceMonitoring ? DeviceDataFlow.Capture : DeviceDataFlow.Render;
                var allDevicesInRole = GetDevices(dataFlow);

                CleanAndUpdateSingleFallbackList(role, allDevicesInRole);
            }
        }

        private List<FallbackDeviceData> GetDevices(DeviceDataFlow dataFlow)
        {
            var audioDevices = new List<FallbackDeviceData>();
            // Disabled, absent and unplugged devices are included as well as active ones, so a
            // disconnected device keeps its saved place instead of being pruned as unknown.
            foreach (var device in _audioDevicesInformationService.GetAudioDevices(dataFlow, State.Active | State.Disabled | State.NotPresent | State.Unplugged, false, true))
            {
                var engineDeviceData = _engineCommunicationService.GetEngineDeviceData(device.ID);
                audioDevices.Add(new FallbackDeviceData
                {
                    Id = device.ID,
                    Label = device.FriendlyName ?? string.Empty,
                    IsSteelseriesWirelessSupported = engineDeviceData.IsWirelessSteelseriesSupported,
                    IsSteelseriesWirelessConnected = engineDeviceData.IsWirelessSteelseriesConnected,
                    IsActive = _audioDevicesInformationService.IsActive(device.ID)
                });
            }
            return audioDevices;
        }

        private void CleanAndUpdateSingleFallbackList(DeviceRole role, List<FallbackDeviceData> systemDevices)
        {
            var includedDeviceIds = _fallbackSettingRepository.GetFallbackDevices(role);
            var excludedDeviceIds = _fallbackSettingRepository.GetFallbackExcludedDevices(role);
            // Unknown ids are saved ids, included or excluded, that no current system device
            // matches. Both queries are deferred and are evaluated again at each use below.
            var unknownDevices = includedDeviceIds.Union(excludedDeviceIds).Where(id => !systemDevices.Select(dev => dev.Id).Contains(id));
            // New devices are system devices missing from the saved order, with active ones first
            // because true sorts above false in descending order. Example: saved [X, A], system
            // devices A, B inactive and C active give unknown [X] and new [C, B], so the stored
            // order becomes [A, C, B].
            var newDevices = systemDevices.Where(device => !includedDeviceIds.Contains(device.Id)).OrderByDescending(device => _audioDevicesInformationService.IsActive(device.Id)).Select(device => device.Id);

            if (newDevices.Any() || unknownDevices.Any())
            {
                includedDeviceIds.RemoveAll(id => unknownDevices.Contains(id));
                includedDeviceIds.AddRange(newDevices);
                _fallbackSettingRepository.SetFallbackDevices(role, includedDeviceIds);
            }

            // Excluded ids are pruned separately and written only when something was removed.
            if (excludedDeviceIds.RemoveAll(id => unknownDevices.Contains(id)) != 0)
            {
                _fallbackSettingRepository.SetExcludedDevices(role, excludedDeviceIds);
            }

            // Exclusion is restored from the saved ids, since freshly built device objects start
            // unexcluded.
            systemDevices.ForEach(x => { if (excludedDeviceIds.Contains(x.Id)) { x.IsExcluded = true; } });
            // After the steps above every system device id is in includedDeviceIds, so each rank
            // is its saved index and the list follows the stored order.
            _fallbackLists[role] = systemDevices.Select(device => new { device, rank = includedDeviceIds.IndexOf(device.Id) }).OrderBy(a => a.rank).Select(a => a.device).ToList();
        }

        private IEnumerable<FallbackDeviceData> GetActiveDevicesForRole(DeviceRole role)
        {
            // A device counts here only if it is both active and not excluded.
            return _fallbackLists[role].Where(device => !device.IsExcluded && device.IsActive);
        }

        private void UpdateFallbackList(DeviceRole role)
        {
            try
            {
                // The whole order is stored as an id list; failures are logged and swallowed, so
                // memory and storage can differ afterwards.
                _fallbackSettingRepository.SetFallbackDevices(role, _fallbackLists[role].Select(dev => dev.Id).ToList());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot update fallback device list");
            }
        }

        private void UpdateExcludedList(DeviceRole role)
        {
            // Collects every excluded id in the role, so the stored set is replaced rather than
            // appended to.
            var devices = _fallbackLists[role].Where(device => device.IsExcluded is true).Select(device => device.Id);

            try
            {
                _fallbackSettingRepository.SetExcludedDevices(role, devices.ToList());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot update excluded device list");
            }
        }

        private void Validate(DeviceRole role, string deviceId)
        {
            Validate(deviceId);
            Validate(role);
        }

        private static void Validate(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                // An empty id also throws ArgumentNullException, not only a null one.
                throw new ArgumentNullException(nameof(deviceId));
            }
        }

        private void Validate(DeviceRole role)
        {
            if (!_fallbackLists.ContainsKey(role))
            {
                // Only the keys created in the field initializer are accepted.
                throw new ArgumentException($"Unhandled device role: {role}");
            }
        }

        private FallbackDeviceData GetDevice(DeviceRole role, string deviceId)
        {
            // Takes the first entry with a matching id in this role; the error message names the
            // role, not the id.
            var device = _fallbackLists[role].Find(x => x.Id == deviceId);

            if (device is null)
            {
                throw new InvalidOperationException($"No fallback device for {role}");
            }

            return device;
        }

        private FallbackDeviceData GetDevice(string deviceId)
        {
            // Searches roles in dictionary order and returns null when no role holds the id,
            // unlike the role overload, which throws.
            return _fallbackLists.SelectMany(deviceByRole => deviceByRole.Value).FirstOrDefault(device => device.Id == deviceId);
        }
    }
}
