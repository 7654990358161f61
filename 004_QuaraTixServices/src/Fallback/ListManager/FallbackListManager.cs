/*
 * Keeps an in-memory, ordered fallback list of audio devices for each device role, saves each
 * list's order and exclusions to the settings repository, and raises FallbackListUpdated for each
 * role it touches. The constructor rebuilds every list from the system's current devices and the
 * stored settings. After that, the public methods change the lists under one lock and call
 * UpdateFallbackList or UpdateExcludedList to save and notify. Capture devices belong only to
 * ChatCapture, and other devices go into every other role. Exclusions are stored both by device id
 * and by hardware id, so a newly seen device that shares hardware with excluded ones can start out
 * excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Fallback.SettingRepository;
using QuaraTix.Logging;

namespace QuaraTix.Services.Fallback.ListManager
{
    public class FallbackListManager : IFallbackListManager
    {
        private readonly ILogger _logger;
        private readonly IFallbackSettingRepository _fallbackSettingRepository;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        /// <summary>
        /// The set of keys is fixed at these five roles, and Validate(role) accepts only these.
        /// Code elsewhere may replace a role's list, but it never adds or removes a key.
        /// </summary>
        private readonly Dictionary<DeviceRole, List<FallbackDeviceData>> _fallbackLists = new Dictionary<DeviceRole, List<FallbackDeviceData>>()
        {
            {DeviceRole.Game, new List<FallbackDeviceData>()},
            {DeviceRole.Media, new List<FallbackDeviceData>()},
            {DeviceRole.ChatCapture, new List<FallbackDeviceData>()},
            {DeviceRole.ChatRender, new List<FallbackDeviceData>()},
            {DeviceRole.Aux, new List<FallbackDeviceData>()},
        };
        /// <summary>
        /// The methods below nest calls such as Exclude into GetFallbackDevices while already
        /// holding this lock. That works because C# locks are re-entrant for the owning thread.
        /// </summary>
        private readonly object _fallbackListsLock = new object();

        public FallbackListManager(
            ILogger logger,
            IFallbackSettingRepository fallbackSettingRepository,
            IAudioDevicesInformationService audioDevicesInformationService,
            IEngineCommunicationService engineCommunicationService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _fallbackSettingRepository = fallbackSettingRepository ?? throw new ArgumentNullException(nameof(fallbackSettingRepository));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));

            // No handler can be attached yet while the constructor runs, so the
            // FallbackListUpdated invocations made during this rebuild reach no one.
            CleanAndUpdateFallbackLists();
        }

        public IEnumerable<DeviceRole> FallbackDeviceRoles => _fallbackLists.Keys;

        public event EventHandler<DeviceRole> FallbackListUpdated;

        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<FallbackDeviceData>>> GetFallbackLists()
        {
            lock (_fallbackListsLock)
            {
                // Returns a new dictionary whose values are snapshot copies, so callers can
                // enumerate them while the lists keep changing.
                return _fallbackLists.ToDictionary(x => x.Key, x => x.Value.ToList().AsEnumerable());
            }
        }

        /// <summary>
        /// An unknown role throws KeyNotFoundException from the indexer. The returned list is a
        /// copy, so callers cannot change the internal order through it.
        /// </summary>
        public IEnumerable<FallbackDeviceData> GetFallbackDevices(DeviceRole role)
        {
            lock (_fallbackListsLock)
            {
                return _fallbackLists[role].ToList();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if the device is not in this role's list. If the device
        /// is already excluded, the current list comes back without saving anything. Otherwise both
        /// the excluded-id list and the device's hardware id are stored, so other ids for the same
        /// hardware can be recognised at the next startup.
        /// </summary>
        public IEnumerable<FallbackDeviceData> Exclude(DeviceRole role, string deviceId)
        {
            Validate(role);
            Validate(deviceId);

            lock (_fallbackListsLock)
            {
                var device = GetDevice(role, deviceId);
                if (device.IsExcluded)
                {
                    return GetFallbackDevices(role);
                }

                device.IsExcluded = true;
                UpdateExcludedList(role);

                if (!string.IsNullOrEmpty(device.HwId))
                {
                    _fallbackSettingRepository.StoreExcludedHwId(role, device.HwId);
                }

                return GetFallbackDevices(role);
            }
        }

        /// <summary>
        /// Takes no Validate calls. An unknown role fails in the indexer, and an unknown id fails
        /// in GetDevice.
        /// </summary>
        public void IncludeDevice(DeviceRole role, string sourceDeviceId)
        {
            lock (_fallbackListsLock)
            {
                var sourceDevice = GetDevice(role, sourceDeviceId);
                sourceDevice.IsExcluded = false;

                UpdateExcludedList(role);

                // The hardware id leaves the stored set only when no entry in this role with that
                // id is still excluded. For example, if A and B share hardware H and both are
                // excluded, including A keeps H stored, and including B later removes it.
                if (!string.IsNullOrEmpty(sourceDevice.HwId))
                {
                    var allUnexcluded = _fallbackLists[role]
                        .Where(d => d.HwId == sourceDevice.HwId)
                        .All(d => !d.IsExcluded);

                    if (allUnexcluded)
                    {
                        _fallbackSettingRepository.RemoveExcludedHwId(role, sourceDevice.HwId);
                    }
                }
            }
        }

        public void SetDevicePosition(DeviceRole role, string deviceId, int position)
        {
            Validate(role);
            Validate(deviceId);

            lock (_fallbackListsLock)
            {
                // The range is 0 to Count-1, checked against the list before the device is moved.
                if (position < 0 || position >= _fallbackLists[role].Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(position));
                }

                var device = GetDevice(role, deviceId);
                // The insert index applies to the list after removal. For example, moving A to
                // position 2 in [A,B,C] gives [B,C] and then [B,C,A].
                if (_fallbackLists[role].IndexOf(device) != position)
                {
                    _fallbackLists[role].Remove(device);
                    _fallbackLists[role].Insert(position, device);
                }

                // Saves and notifies even when the position did not change.
                UpdateFallbackList(role);
            }
        }

        public void SetDevicePositionToLast(DeviceRole role, string deviceId)
        {
            Validate(role);
            Validate(deviceId);

            lock (_fallbackListsLock)
            {
                var device = GetDevice(role, deviceId);
                _fallbackLists[role].Remove(device);
                _fallbackLists[role].Add(device);

                UpdateFallbackList(role);
            }
        }

        /// <summary>
        /// GetDevice throws when the id is missing, so this never returns -1.
        /// </summary>
        public int GetDevicePosition(DeviceRole role, string id)
        {
            Validate(role);
            Validate(id);

            lock (_fallbackListsLock)
            {
                var device = GetDevice(role, id);
                return _fallbackLists[role].IndexOf(device);
            }
        }

        /// <summary>
        /// Returns false when the id is already in any role or the audio service does not know it.
        /// Returns true after adding one entry per target role.
        /// </summary>
        public bool AddDevice(string id, bool shouldSyncEngineData)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                if (GetDevice(id) != null)
                {
                    return false;
                }

                // Without engine sync, the wireless flags take whatever defaults a new
                // EngineDeviceData holds.
                var engineDeviceData = new EngineDeviceData();
                var audioDevice = _audioDevicesInformationService.GetAudioDevice(id);
                if (audioDevice == null)
                {
                    _logger.Warning($"cannot add device {id} to the fallback list");
                    return false;
                }

                if (shouldSyncEngineData)
                {
                    engineDeviceData = _engineCommunicationService.GetEngineDeviceData(id);
                }

                var rolesToAdd = new List<DeviceRole>();

                if (audioDevice.DataFlow == DeviceDataFlow.Capture)
                {
                    rolesToAdd.Add(DeviceRole.ChatCapture);
                }
                else
                {
                    // Render devices join Game, Media, ChatRender and Aux.
                    rolesToAdd = _fallbackLists.Keys.Where(r => r != DeviceRole.ChatCapture).ToList();
                }

                foreach (var role in rolesToAdd)
                {
                    // A separate object is built for each role, so exclusion and other flags can
                    // later differ per role.
                    var fallbackDeviceData = new FallbackDeviceData
                    {
                        Id = id,
                        Label = audioDevice.FriendlyName,
                        IsSteelseriesWirelessSupported = engineDeviceData.IsWirelessSteelseriesSupported,
                        IsSteelseriesWirelessConnected = engineDeviceData.IsWirelessSteelseriesConnected,
                        IsActive = audioDevice.State == State.Active,
                        IsExcluded = false,
                        HwId = audioDevice.HwId
                    };

                    // New entries go to the end of each list, and each role is saved and notified
                    // on its own.
                    _fallbackLists[role].Add(fallbackDeviceData);
                    UpdateFallbackList(role);
                }

                return true;
            }
        }

        /// <summary>
        /// Removes the id from every role and notifies only the roles that held it. The stored
        /// order is not rewritten here, so the id stays in settings until the startup cleanup drops
        /// ids missing from the system.
        /// </summary>
        public void RemoveDevice(string id)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys)
                {
                    var removedCount = _fallbackLists[role].RemoveAll(d => d.Id == id);
                    if (removedCount > 0)
                    {
                        FallbackListUpdated?.Invoke(this, role);
                    }
                }
            }
        }

        /// <summary>
        /// Like the two wireless setters below, this changes the flag on the matching entry in
        /// every role and notifies each such role. The flag lives only in memory, and nothing is
        /// saved.
        /// </summary>
        public void SetDeviceActiveState(string id, bool isActive)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys)
                {
                    var device = _fallbackLists[role].Find(x => x.Id == id);
                    if (device != null)
                    {
                        device.IsActive = isActive;
                        FallbackListUpdated?.Invoke(this, role);
                    }
                }
            }
        }

        public void SetWirelessDeviceConnectedState(string id, bool isConnected)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys)
                {
                    var device = _fallbackLists[role].Find(x => x.Id == id);
                    if (device != null)
                    {
                        device.IsSteelseriesWirelessConnected = isConnected;
                        FallbackListUpdated?.Invoke(this, role);
                    }
                }
            }
        }

        public void SetWirelessDeviceSupportedState(string id, bool isSupported)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys)
                {
                    var device = _fallbackLists[role].Find(x => x.Id == id);
                    if (device != null)
                    {
                        device.IsSteelseriesWirelessSupported = isSupported;
                        FallbackListUpdated?.Invoke(this, role);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first entry found across all roles, and throws if no role holds the id.
        /// </summary>
        public bool GetWirelessDeviceSupportedState(string id)
        {
            Validate(id);

            lock (_fallbackListsLock)
            {
                return (GetDevice(id) 
                    ?? throw new InvalidOperationException(
                        "Cannot get wireless device is supported state, device not found"))
                    .IsSteelseriesWirelessSupported;
            }
        }

        public bool IsDeviceExcluded(DeviceRole role, string deviceId)
        {
            Validate(role);
            Validate(deviceId);

            lock (_fallbackListsLock)
            {
                return GetDevice(role, deviceId).IsExcluded;
            }
        }

        /// <summary>
        /// A null or empty hardware id returns false without querying the repository. The check
        /// reads the stored hardware-id set, not the in-memory IsExcluded flags.
        /// </summary>
        public bool IsHwIdExcluded(DeviceRole role, string hwId)
        {
            Validate(role);

            if (!IsValidHwId(hwId))
            {
                return false;
            }

            lock (_fallbackLists)
            {
                return _fallbackSettingRepository.GetExcludedHwIds(role).Contains(hwId);
            }
        }

        /// <summary>
        /// Copies the source role's list into every other role except ChatCapture, then saves each
        /// target's order, excluded ids and hardware-id set from the source.
        /// </summary>
        public void LinkAllRenderRoles(DeviceRole sourceRole)
        {
            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys.Where(r => r != DeviceRole.ChatCapture && r != sourceRole))
                {
                    List<FallbackDeviceData> list = new List<FallbackDeviceData>();
                    foreach (FallbackDeviceData fallbackDeviceData in _fallbackLists[sourceRole])
                        list.Add(fallbackDeviceData with { });
                    _fallbackLists[role] = list;

                    UpdateFallbackList(role);
                    UpdateExcludedList(role);
                    _fallbackSettingRepository.SetExcludedHwIds(role, _fallbackSettingRepository.GetExcludedHwIds(sourceRole));
                }
            }
        }

        /// <summary>
        /// Each role fetches system devices afresh, so roles never share entry objects. The list is
        /// cleaned before InitializeHwIdExcludedList runs, because that step reads the IsExcluded
        /// flags set during cleaning.
        /// </summary>
        private void CleanAndUpdateFallbackLists()
        {
            lock (_fallbackListsLock)
            {
                foreach (var role in _fallbackLists.Keys)
                {
                    var dataFlow = role == DeviceRole.ChatCapture ? DeviceDataFlow.Capture : DeviceDataFlow.Render;
                    var allSystemDevicesWithData = GetDevices(dataFlow);

                    CleanAndUpdateSingleFallbackList(role, allSystemDevicesWithData);
                    InitializeHwIdExcludedList(role);

                    FallbackListUpdated?.Invoke(this, role);
                }
            }
        }

        private List<FallbackDeviceData> GetDevices(DeviceDataFlow dataFlow)
        {
            var devices = new List<FallbackDeviceData>();
            // Devices in any of the four listed states are included, so the lists also keep
            // disabled, absent and unplugged devices. The engine is queried once per device.
            foreach (var device in _audioDevicesInformationService.GetAudioDevices(dataFlow, State.Active | State.Disabled | State.Notpresent | State.Unplugged, false, true))
            {
                var engineDeviceData = _engineCommunicationService.GetEngineDeviceData(device.ID);
                devices.Add(new FallbackDeviceData
                {
                    Id = device.ID,
                    Label = device.FriendlyName ?? string.Empty,
                    IsSteelseriesWirelessSupported = engineDeviceData.IsWirelessSteelseriesSupported,
                    IsSteelseriesWirelessConnected = engineDeviceData.IsWirelessSteelseriesConnected,
                    IsActive = device.State == State.Active,
                    HwId = device.HwId
                });
            }
            return devices;
        }

        /// <summary>
        /// Reconciles the stored order and exclusions with the devices the system reports now, then
        /// rebuilds the role's list in the stored order. The id lists read from the repository are
        /// changed in place and written back only when something changed.
        /// </summary>
        private void CleanAndUpdateSingleFallbackList(DeviceRole role, List<FallbackDeviceData> systemDevices)
        {
            var includedDeviceIds = _fallbackSettingRepository.GetFallbackDevices(role);
            var excludedDeviceIds = _fallbackSettingRepository.GetFallbackExcludedDevices(role);

            // Stored ids, included or excluded, that the system no longer reports. For example,
            // with stored included [A,B], excluded [C] and system devices A and D, this gives
            // [B,C].
            var deviceIdsToRemove = includedDeviceIds.Union(excludedDeviceIds).Where(id => !systemDevices.Select(dev => dev.Id).Contains(id)).ToList();
            // The modified flag records whether the excluded ids must be saved again.
            var modified = excludedDeviceIds.RemoveAll(deviceIdsToRemove.Contains) != 0;

            systemDevices.ForEach(x =>
            {
                if (excludedDeviceIds.Contains(x.Id))
                {
                    x.IsExcluded = true;
                }
            });

            // System devices not yet in the stored order. Those for which GetActiveAudioDevice
            // returns a device come first, while OrderByDescending keeps the system order inside
            // each group.
            var devicesToInclude = systemDevices
                .Where(device => !includedDeviceIds.Contains(device.Id))
                .OrderByDescending(device => _audioDevicesInformationService.GetActiveAudioDevice(device.Id) != null)
                .Select(device => device.Id)
                .ToList();

            // A new device is excluded automatically only when its hardware id is in the stored
            // excluded set and at least one already-known device shares that hardware id, with all
            // such devices excluded. For example, new D with hardware H and known A with H
            // excluded makes D excluded. If A is included, D stays included.
            foreach (var device in systemDevices.Where(x => devicesToInclude.Contains(x.Id)))
            {
                if (!IsHwIdExcluded(role, device.HwId))
                {
                    continue;
                }

                var equivalentDevices = systemDevices.Where(d => d.HwId == device.HwId && !devicesToInclude.Contains(d.Id)).ToList();
                if (equivalentDevices.Count == 0)
                {
                    continue;
                }

                if (equivalentDevices.Any(d => !d.IsExcluded))
                {
                    continue;
                }

                device.IsExcluded = true;
                excludedDeviceIds.Add(device.Id);
                modified = true;
            }

            if (modified)
            {
                _fallbackSettingRepository.SetExcludedDevices(role, excludedDeviceIds);
            }

            // Drops the vanished ids and appends the new ones at the end. Continuing the example,
            // the included list [A,B] becomes [A,D].
            if (devicesToInclude.Count != 0 || deviceIdsToRemove.Count != 0)
            {
                includedDeviceIds.RemoveAll(deviceIdsToRemove.Contains);
                includedDeviceIds.AddRange(devicesToInclude);
                _fallbackSettingRepository.SetFallbackDevices(role, includedDeviceIds);
            }

            // After the update, every system device is in includedDeviceIds, so this sorts by the
            // stored position. In the example, the list becomes [A,D].
            _fallbackLists[role] = systemDevices.OrderBy(device => includedDeviceIds.IndexOf(device.Id)).ToList();
        }

        /// <summary>
        /// Adds the hardware ids of devices excluded by id to the stored hardware-id set, so the
        /// two stay in step. If the repository fails, the error is logged and startup continues.
        /// </summary>
        private void InitializeHwIdExcludedList(DeviceRole role)
        {
            try
            {
                var hwIds = _fallbackSettingRepository.GetExcludedHwIds(role);

                // load all existing, excluded devices
                var excludedDevices = _fallbackLists[role]
                    .Where(device => device.IsExcluded)
                    .Select(device => device.HwId)
                    .Distinct()
                    .ToList();

                // When nothing new needs merging, the method returns early and the repository is
                // not written.
                var hwIdsToMerge = excludedDevices.Except(hwIds).ToList();
                if (hwIdsToMerge.Count == 0)
                {
                    return;
                }

                hwIds.AddRange(hwIdsToMerge);
                _fallbackSettingRepository.SetExcludedHwIds(role, hwIds.Distinct().ToList());
            }
            catch (Exception e)
            {
                // log and fail gracefully
                _logger.Warning(e, $"Cannot Initialize HwId excluded list");
            }
        }

        /// <summary>
        /// Saves the role's current order as a list of ids. A repository failure is logged, and the
        /// event is still raised so listeners see the in-memory state.
        /// </summary>
        private void UpdateFallbackList(DeviceRole role)
        {
            try
            {
                _fallbackSettingRepository.SetFallbackDevices(role, _fallbackLists[role].Select(dev => dev.Id).ToList());
            }
            catch (Exception e)
            {
                // log and fail gracefully
                _logger.Error(e, "Cannot update fallback device list");
            }

            FallbackListUpdated?.Invoke(this, role);
        }

        /// <summary>
        /// Saves the ids of the role's excluded entries, then notifies even if saving failed.
        /// </summary>
        private void UpdateExcludedList(DeviceRole role)
        {
            var excludedDevices = _fallbackLists[role]
                .Where(device => device.IsExcluded)
                .Select(device => device.Id);

            try
            {
                _fallbackSettingRepository.SetExcludedDevices(role, excludedDevices.ToList());
            }
            catch (Exception e)
            {
                // log and fail gracefully
                _logger.Error(e, "Cannot update excluded device list");
            }

            FallbackListUpdated?.Invoke(this, role);
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty string as well as for null.
        /// </summary>
        private static void Validate(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException(nameof(deviceId));
            }
        }

        private void Validate(DeviceRole role)
        {
            if (!_fallbackLists.ContainsKey(role))
            {
                throw new ArgumentException("Unhandled device role: " + role);
            }
        }

        private static bool IsValidHwId(string hwId)
        {
            return !string.IsNullOrEmpty(hwId);
        }

        /// <summary>
        /// Throws InvalidOperationException when the role's list lacks the id. The message names
        /// only the role.
        /// </summary>
        private FallbackDeviceData GetDevice(DeviceRole role, string deviceId)
        {
            return _fallbackLists[role].Find(x => x.Id == deviceId)
                ?? throw new InvalidOperationException($"No fallback device for {role}");
        }

        /// <summary>
        /// Returns null when no role holds the id, otherwise the first match in dictionary
        /// enumeration order.
        /// </summary>
        private FallbackDeviceData GetDevice(string deviceId)
        {
            return _fallbackLists.SelectMany(deviceByRole => deviceByRole.Value).FirstOrDefault(device => device.Id == deviceId);
        }
    }
}
