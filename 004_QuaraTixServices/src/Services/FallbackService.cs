/*
 * Keeps each audio role's redirection pointed at a usable device by applying per-role ordered
 * fallback lists and reacting to device, power, engine and redirection events. The constructor
 * subscribes to those events, then restores or falls back every role, and then opens a timed
 * window during which the wireless trigger stays inactive. Public methods change ordering and
 * exclusion through the list manager and return lists that the device provider builds against the
 * current redirection. The event handlers all end in Fallback, FallbackOnDevice or SetRedirection,
 * which write to the redirection service and store each role's last selected device in the setting
 * repository. Three pieces of mutable state link these paths: the ids of newly added devices, the
 * initializing flag and the onboarding flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Fallback.DeviceProvider;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Fallback.SettingRepository;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// Dispose detaches every handler that the constructor attaches. Without it, the event sources
    /// keep this instance alive and its handlers keep changing redirections.
    /// </summary>
    public class FallbackService : IFallbackService, IDisposable
    {
        /// <summary>
        /// Index 0 is the top of a role's ordered list. Onboarding devices and newly plugged-in
        /// devices are placed here.
        /// </summary>
        private const int HighestPriority = 0;

        /// <summary>
        /// A fifteen-second value that callers can pass as wirelessInitializationDelay. The
        /// constructor reads only its parameter and does not use this property.
        /// </summary>
        public static TimeSpan DefaultWirelessInitializationDelay => TimeSpan.FromSeconds(value: 15);

        private readonly ILogger _logger;
        private readonly IFallbackListManager _fallbackListManager;
        private readonly IFallbackSettingRepository _fallbackSettingRepository;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IAudioDevicesInteropService _audioDevicesInteropService;
        private readonly IPowerMonitoringService _powerMonitoringService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IVADService _vadService;
        private readonly IFallbackDeviceProvider _fallbackDeviceProvider;
        /// <summary>
        /// Captured once from the list manager in the constructor, and iterated by the routing
        /// code. GetFallbackDevices() and LogFallbackDevices instead read FallbackDeviceRoles again
        /// on each call.
        /// </summary>
        private readonly IEnumerable<DeviceRole> _roles;
        private readonly TimeSpan _wirelessInitializationDelay;
        /// <summary>
        /// Ids of valid non-VAD devices recorded by OnDeviceAddedEvent. OnDefaultDeviceEvent
        /// consumes them: when one becomes the default, DefaultClassicVADs runs and one occurrence
        /// of the id is removed, so each addition triggers that call at most once.
        /// </summary>
        private readonly List<string> _addedDeviceIds = new List<string>();

        /// <summary>
        /// True from LaunchWirelessTriggerInitializing until its delay elapses. It is cleared on a
        /// thread-pool thread. While it is true, IsWirelessTriggerActive reads false even when the
        /// trigger is enabled.
        /// </summary>
        private bool _isWirelessTriggerInitializing;
        /// <summary>
        /// Set by SetupOnboardingDevices and never cleared. After the delay it makes the post-delay
        /// sync run with withFallback false, so the onboarding choices are not overridden by
        /// RestoreOrFallbackRedirections.
        /// </summary>
        private bool _hasOnboardingSetupBeenTriggered;
        private bool _disposed;

        public FallbackService(
            ILogger logger,
            IFallbackListManager fallbackListManager,
            IFallbackSettingRepository fallbackSettingRepository,
            IClassicRedirectionService redirectionService,
            IAudioDevicesInteropService audioDevicesInteropService,
            IPowerMonitoringService powerMonitoringService,
            IEngineCommunicationService engineCommunicationService,
            IAudioDevicesInformationService audioDevicesInformationService,
            IVADService vadService,
            TimeSpan wirelessInitializationDelay,
            IFallbackDeviceProvider fallbackDeviceProvider)
        {
            // Every dependency except the TimeSpan is null-checked. A zero delay is accepted and
            // ends the wireless window as soon as the background task runs.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _fallbackListManager = fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
            _fallbackSettingRepository = fallbackSettingRepository ?? throw new ArgumentNullException(nameof(fallbackSettingRepository));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _powerMonitoringService = powerMonitoringService ?? throw new ArgumentNullException(nameof(powerMonitoringService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _vadService = vadService ?? throw new ArgumentNullException(nameof(vadService));
            _wirelessInitializationDelay = wirelessInitializationDelay;
            _fallbackDeviceProvider = fallbackDeviceProvider ?? throw new ArgumentNullException(nameof(fallbackDeviceProvider));
            // _roles must be assigned before Initialize, which iterates it.
            _roles = _fallbackListManager.FallbackDeviceRoles;

            StartMonitoring();
            Initialize();
            LogFallbackOptions("initialization");
            LogFallbackDevices("initialization");
            LaunchWirelessTriggerInitializing();
        }

        /// <summary>
        /// The setter writes and logs only on a change. It does not re-run any fallback, so
        /// existing redirections stay as they are until the next event.
        /// </summary>
        public bool IsEnabled
        {
            get => _fallbackSettingRepository.IsEnabled;
            set
            {
                if (_fallbackSettingRepository.IsEnabled != value)
                {
                    _fallbackSettingRepository.IsEnabled = value;
                    LogFallbackOptions("is-enabled");
                }
            }
        }

        public bool IsWirelessTriggerEnabled
        {
            // Gated by the master switch. When IsEnabled is false this reads false, but the stored
            // value is kept.
            get => IsEnabled && _fallbackSettingRepository.IsWirelessTriggerEnabled;
            set
            {
                // Compares against the stored value, not against the gated getter. For example,
                // with IsEnabled false and the stored value true, the getter returns false, yet
                // assigning true does nothing.
                if (_fallbackSettingRepository.IsWirelessTriggerEnabled != value)
                {
                    _fallbackSettingRepository.IsWirelessTriggerEnabled = value;
                    LogFallbackOptions("is-wireless-trigger-enabled");
                }
            }
        }

        /// <summary>
        /// Wireless-driven routing needs the master switch, the wireless setting, and the end of
        /// the post-start or post-resume delay.
        /// </summary>
        private bool IsWirelessTriggerActive => IsWirelessTriggerEnabled && !_isWirelessTriggerInitializing;

        public bool IsFallbackOnRebootEnabled
        {
            // Gated by IsEnabled in the same way as the wireless trigger. The setter also compares
            // against the stored value.
            get => IsEnabled && _fallbackSettingRepository.IsFallbackOnRebootEnabled;
            set
            {
                if (_fallbackSettingRepository.IsFallbackOnRebootEnabled != value)
                {
                    _fallbackSettingRepository.IsFallbackOnRebootEnabled = value;
                    LogFallbackOptions("is-fallback-on-reboot-enabled");
                }
            }
        }

        /// <summary>
        /// A null dictionary throws. Entries whose role is not in _roles, or whose device is
        /// missing, empty or VAD, are skipped without notice. Each accepted device is moved to
        /// position 0 and redirected right away. Any exception is logged and swallowed, and devices
        /// already processed keep their changes.
        /// </summary>
        public void SetupOnboardingDevices(IDictionary<DeviceRole, string> devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices), "cannot be null or empty");
            }

            // Set before the loop, so even a setup that fails partway still suppresses the
            // fallback after the delay.
            _hasOnboardingSetupBeenTriggered = true;

            try
            {
                foreach (var role in devices.Keys)
                {
                    string? deviceId = devices[role];

                    if (_roles.Contains(role) && IsValidDevice(deviceId))
                    {
                        _fallbackListManager.SetDevicePosition(role, deviceId, HighestPriority);
                        // Writes the redirection directly rather than through SetRedirection. The
                        // last-selected record is therefore not written here.
                        _redirectionService.SetDeviceId(role.ToRedirectionId(), deviceId);
                        LogFallbackDevice("onboarding", deviceId, role);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, "Cannot setup onboarding redirections");
            }
        }

        /// <summary>
        /// Excludes the device and every other entry in the role's list that shares its HwId. If
        /// the current redirection is any of these ids, Fallback picks the next available device.
        /// For example, A and B share a HwId and the current device is B: excluding A excludes both
        /// and moves the role off B.
        /// </summary>
        public IEnumerable<ExtendedFallbackDeviceData> ExcludeDevice(DeviceRole role, string deviceId)
        {
            var excludedDeviceIds = new List<string> { deviceId };
            _fallbackListManager.Exclude(role, deviceId);
            LogFallbackDevice("device excluded", deviceId, role);

            foreach (string id in GetSameHwidDevicesIds(role, deviceId))
            {
                _fallbackListManager.Exclude(role, id);
                excludedDeviceIds.Add(id);
                LogFallbackDevice("device excluded by hwid; ref='" + deviceId + "'", id, role);
            }

            // Read after all the exclusions, so that Fallback asks the provider with those
            // exclusions already applied.
            string currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
            if (excludedDeviceIds.Contains(currentDeviceId))
            {
                Fallback(role);
            }

            return GetFallbackDevices(role);
        }

        /// <summary>
        /// Builds a fresh dictionary with one extended list per role currently reported by the list
        /// manager.
        /// </summary>
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> GetFallbackDevices()
        {
            var devices = new Dictionary<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>();

            foreach (var role in _fallbackListManager.FallbackDeviceRoles)
            {
                devices[role] = GetFallbackDevices(role);
            }

            return devices;
        }

        /// <summary>
        /// If the source is not excluded, this does nothing at all, and siblings sharing its HwId
        /// are left as they are. Otherwise it includes the source and those siblings, moving each
        /// one in front of destinationDeviceId, and returns the list from the last move.
        /// Redirections are not changed.
        /// </summary>
        public IEnumerable<ExtendedFallbackDeviceData> IncludeDevice(DeviceRole role, string sourceDeviceId, string destinationDeviceId)
        {
            bool isExcluded = _fallbackListManager.IsDeviceExcluded(role, sourceDeviceId);

            // Siblings are found only after the source is included, and the source itself is
            // filtered out of them.
            if (isExcluded == false)
            {
                return GetFallbackDevices(role);
            }

            _fallbackListManager.IncludeDevice(role, sourceDeviceId);
            LogFallbackDevice("device included", sourceDeviceId, role);

            IEnumerable<ExtendedFallbackDeviceData> fallbackDevices = SetDevicePosition(role, sourceDeviceId, destinationDeviceId);

            foreach (string id in GetSameHwidDevicesIds(role, sourceDeviceId))
            {
                _fallbackListManager.IncludeDevice(role, id);
                fallbackDevices = SetDevicePosition(role, id, destinationDeviceId);
                LogFallbackDevice("device included by hwid; ref='" + sourceDeviceId + "'", id, role);
            }

            return fallbackDevices;
        }

        /// <summary>
        /// Uses the device's data flow to choose the roles: render devices use every render role,
        /// and any other flow uses LoopbackCapture only. An unknown id is logged and the lists are
        /// returned unchanged.
        /// </summary>
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> ExcludeDeviceFromAll(string deviceId)
        {
            AudioDevice? audioDevice = GetAudioDevice(deviceId);
            if (audioDevice == null)
            {
                _logger.Warning("cannot exclude all: " + deviceId + " is not found");
                return GetFallbackDevices();
            }

            LogFallbackDevice($"excluding device from all {audioDevice.DataFlow}", deviceId);
            foreach (DeviceRole role in GetDeviceDataFlowRoles(audioDevice.DataFlow))
            {
                ExcludeDevice(role, deviceId);
            }

            return GetFallbackDevices();
        }

        /// <summary>
        /// Mirrors ExcludeDeviceFromAll, including the same role selection, and returns the full
        /// per-role dictionary.
        /// </summary>
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> IncludeDeviceInAll(string sourceDeviceId, string destinationDeviceId)
        {
            AudioDevice? audioDevice = GetAudioDevice(sourceDeviceId);
            if (audioDevice == null)
            {
                _logger.Warning("cannot include all: " + sourceDeviceId + " is not found");
                return GetFallbackDevices();
            }

            LogFallbackDevice($"including device in all {audioDevice.DataFlow}", sourceDeviceId);
            foreach (DeviceRole role in GetDeviceDataFlowRoles(audioDevice.DataFlow))
            {
                IncludeDevice(role, sourceDeviceId, destinationDeviceId);
            }

            return GetFallbackDevices();
        }

        /// <summary>
        /// An empty destination sends the source to the end of the list. Otherwise the source is
        /// placed just before the destination.
        /// </summary>
        public IEnumerable<ExtendedFallbackDeviceData> SetDevicePosition(DeviceRole role, string sourceDeviceId, string destinationDeviceId)
        {
            if (string.IsNullOrEmpty(destinationDeviceId))
            {
                _fallbackListManager.SetDevicePositionToLast(role, sourceDeviceId);
                LogFallbackDevices($"moved '{role}' device '{sourceDeviceId}' last", role);
            }
            else
            {
                int srcPosition = _fallbackListManager.GetDevicePosition(role, sourceDeviceId);
                int dstPosition = _fallbackListManager.GetDevicePosition(role, destinationDeviceId);
                // The -1 makes up for the source's own slot vanishing above the destination, if
                // the manager inserts into the list without the source. For example, in [A,B,C,D],
                // moving A before C gives src 0, dst 2 and new 1, so [B,A,C,D]. Moving D before B
                // gives src 3, dst 1 and new 1, so [A,D,B,C]. When source and destination are the
                // same, the position is unchanged.
                int newDstPosition = srcPosition < dstPosition ? dstPosition - 1 : dstPosition;
                _fallbackListManager.SetDevicePosition(role, sourceDeviceId, newDstPosition);

                LogFallbackDevices($"moved '{role}' device '{sourceDeviceId}' to '{newDstPosition}'", role);
            }

            return GetFallbackDevices(role);
        }

        /// <summary>
        /// Applies SetDevicePosition to each role that matches the source's data flow. If the
        /// source device is not found, nothing is moved.
        /// </summary>
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> SetDevicePositionInAll(string sourceDeviceId, string destinationDeviceId)
        {
            AudioDevice? audioDevice = GetAudioDevice(sourceDeviceId);
            if (audioDevice == null)
            {
                _logger.Warning("cannot set device position: " + sourceDeviceId + " not found");
                return GetFallbackDevices();
            }

            foreach (DeviceRole role in GetDeviceDataFlowRoles(audioDevice.DataFlow))
            {
                SetDevicePosition(role, sourceDeviceId, destinationDeviceId);
            }

            return GetFallbackDevices();
        }

        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> Link(DeviceRole sourceRole)
        {
            // LoopbackCapture cannot be a link source, so the call returns the lists unchanged.
            if (sourceRole == DeviceRole.LoopbackCapture)
            {
                return GetFallbackDevices();
            }

            _fallbackListManager.LinkAllRenderRoles(sourceRole);
            // This dictionary is used both to detect excluded current devices and as the return
            // value. The return value is fetched before any fallback in the loop.
            var devices = GetFallbackDevices();

            // change redirections to fit links
            foreach (var role in _roles.Where(r => r != DeviceRole.LoopbackCapture))
            {
                IEnumerable<ExtendedFallbackDeviceData>? fallbackDevices = devices
                    .FirstOrDefault(x => x.Key == role).Value;
                if (fallbackDevices != null)
                {
                    string currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
                    ExtendedFallbackDeviceData? currentDevice = fallbackDevices
                        .FirstOrDefault(x => x.Id == currentDeviceId);

                    // A current device that linking has turned into an excluded entry is moved
                    // away from. A current device absent from the list is left alone.
                    if (currentDevice != null && currentDevice.IsExcluded)
                    {
                        Fallback(role);
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Steps to the next available device after the current one, using the provider's rules and
        /// the wireless trigger state. A null result leaves the redirection as it is. Unlike
        /// Fallback, this does not check IsEnabled.
        /// </summary>
        public FallbackDeviceData? SetNextDevice(DeviceRole role)
        {
            string? currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
            FallbackDeviceData? newDevice =
                _fallbackDeviceProvider.GetNextAvailableFallbackDevice(role, currentDeviceId, IsWirelessTriggerActive);
            if (newDevice != null)
            {
                SetRedirection(role, newDevice.Id);
            }

            return newDevice;
        }

        /// <summary>
        /// The backward counterpart of SetNextDevice, with the same null handling.
        /// </summary>
        public FallbackDeviceData? SetPreviousDevice(DeviceRole role)
        {
            string? currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
            FallbackDeviceData? newDevice =
                _fallbackDeviceProvider.GetPreviousAvailableFallbackDevice(role, currentDeviceId, IsWirelessTriggerActive);
            if (newDevice != null)
            {
                SetRedirection(role, newDevice.Id);
            }

            return newDevice;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handlers are detached only on the disposing path. _disposed makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    StopMonitoring();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Attaches seven handlers. StopMonitoring must detach exactly the same set, or a handler
        /// stays attached after disposal.
        /// </summary>
        private void StartMonitoring()
        {
            using (_logger.TimeAnalysis())
            {
                _audioDevicesInteropService.DefaultDeviceEvent += OnDefaultDeviceEvent;
                _audioDevicesInteropService.DeviceAddedEvent += OnDeviceAddedEvent;
                _audioDevicesInteropService.DeviceStateEvent += OnDeviceStateEvent;
                _powerMonitoringService.ResumeEvent += OnResume;
                _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
                _engineCommunicationService.WirelessConnectionStatusChanged += WirelessDeviceConnectionChangedEventHandler;
                _redirectionService.DeviceChanged += OnRedirectionDeviceChanged;
            }
        }

        private void StopMonitoring()
        {
            using (_logger.TimeAnalysis())
            {
                _audioDevicesInteropService.DefaultDeviceEvent -= OnDefaultDeviceEvent;
                _audioDevicesInteropService.DeviceAddedEvent -= OnDeviceAddedEvent;
                _audioDevicesInteropService.DeviceStateEvent -= OnDeviceStateEvent;
                _powerMonitoringService.ResumeEvent -= OnResume;
                _engineCommunicationService.EngineMmDevicesMetadataListUpdated -= OnEngineMmDevicesMetadataListUpdated;
                _engineCommunicationService.WirelessConnectionStatusChanged -= WirelessDeviceConnectionChangedEventHandler;
                _redirectionService.DeviceChanged -= OnRedirectionDeviceChanged;
            }
        }

        /// <summary>
        /// With fallback-on-reboot enabled, each role either gets its last selected active device
        /// back or falls back. Otherwise the code only tries to restore the last selected active
        /// device, and roles where that fails keep their current target. Runs from the constructor
        /// and on resume.
        /// </summary>
        private void Initialize()
        {
            if (IsFallbackOnRebootEnabled)
            {
                RestoreOrFallbackRedirections(IsActive);
            }
            else
            {
                foreach (DeviceRole role in _roles)
                {
                    _ = SelectLatestDevice(role, IsActive);
                }
            }
        }

        private void OnEngineMmDevicesMetadataListUpdated(object? sender, EventArgs e)
        {
            // Engine metadata changes re-run restore-or-fallback, using the stricter
            // wireless-compatibility predicate, when fallback-on-reboot is on.
            SyncEngineDeviceData(withFallback: true);
        }

        private void LaunchWirelessTriggerInitializing()
        {
            _isWirelessTriggerInitializing = true;
            LogFallbackOptions("is-wireless-trigger-initializing");

            // Fire-and-forget: the constructor and OnResume return without waiting for the delay.
            Task.Run(async () =>
            {
                await Task.Delay(_wirelessInitializationDelay).ConfigureAwait(continueOnCapturedContext: false);

                _isWirelessTriggerInitializing = false;
                LogFallbackOptions("is-wireless-trigger-initializing");
                _logger.Information("Wireless fallback trigger is ready");

                if (IsFallbackOnRebootEnabled)
                {
                    // If onboarding has already run, withFallback is false and the sync does
                    // nothing. Only the flag reset and the logging take effect.
                    SyncEngineDeviceData(withFallback: _hasOnboardingSetupBeenTriggered == false);
                }
            });
        }

        /// <summary>
        /// Power resume repeats start-up: restore or fall back, then reopen the wireless window.
        /// Exceptions are logged so they do not escape the event source.
        /// </summary>
        private void OnResume(object? sender, EventArgs e)
        {
            try
            {
                Initialize();
                LaunchWirelessTriggerInitializing();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Fails to run fallback initialization on resume");
            }
        }

        private void SyncEngineDeviceData(bool withFallback)
        {
            if (IsFallbackOnRebootEnabled && withFallback)
            {
                // IsWirelessFallbackCompatible also rejects wireless-capable devices that are
                // reported disconnected while the trigger is active.
                RestoreOrFallbackRedirections(IsWirelessFallbackCompatible);
            }
        }

        private void OnDefaultDeviceEvent(object? sender, DefaultDeviceEventArgs e)
        {
            // Only defaults that belong to a just-added device reset the VADs. Other default
            // changes are ignored.
            if (_addedDeviceIds.Contains(e.DeviceID))
            {
                _vadService.DefaultClassicVADs();
                _ = _addedDeviceIds.Remove(e.DeviceID);
            }
        }

        private void OnDeviceAddedEvent(object? sender, DeviceEventArgs e)
        {
            // VAD devices and devices that cannot be looked up are ignored completely.
            if (IsValidDevice(e.DeviceID) == false)
            {
                return;
            }

            _addedDeviceIds.Add(e.DeviceID);
            // The device is recorded and registered before its data flow is looked up. If the
            // lookup then fails, the device keeps its registration but its priority is not
            // changed.
            AddFallbackDevice(e.DeviceID, shouldSyncEngineData: true);

            DeviceDataFlow dataFlow;
            try
            {
                AudioDevice? device = GetAudioDevice(e.DeviceID);
                if (device == null)
                {
                    return;
                }

                dataFlow = device.DataFlow;
            }
            catch (Exception)
            {
                return;
            }

            // By default if a device is plugged in, it is added last in active devices list
            // In a render stream passing through the loopback, we don't want new device to be last priority
            if (dataFlow == DeviceDataFlow.Render)
            {
                foreach (DeviceRole role in _roles.Where(r => r != DeviceRole.LoopbackCapture))
                {
                    // Handles each render role, but does not redirect. Redirection follows later
                    // from the device state event.
                    ExcludeOrSetFirst(role, e.DeviceID);
                }
            }
            else
            {
                ExcludeOrSetFirst(DeviceRole.LoopbackCapture, e.DeviceID);
            }
        }

        /// <summary>
        /// Exclusions remembered by HwId: a new instance of hardware whose HwId is excluded, and
        /// whose other instances are all excluded, is excluded too. For example, with HwId H
        /// excluded and its instance A excluded, a new instance C is excluded. If A were included,
        /// C would go to the top.
        /// </summary>
        private void ExcludeOrSetFirst(DeviceRole role, string deviceId)
        {
            if (IsDeviceHwIdExcluded(role, deviceId))
            {
                _fallbackListManager.Exclude(role, deviceId);
            }
            else
            {
                _fallbackListManager.SetDevicePosition(role, deviceId, HighestPriority);
            }
        }

        private void WirelessDeviceConnectionChangedEventHandler(object? sender, WirelessConnectionStatusEventArgs deviceStatus)
        {
            LogFallbackDevice($"Wireless is '{deviceStatus.IsConnected}'", deviceStatus.Id);

            // Registers the device without an engine sync, then records the connection and marks
            // the device wireless-supported.
            AddFallbackDevice(deviceStatus.Id, shouldSyncEngineData: false);

            _fallbackListManager.SetWirelessDeviceConnectedState(deviceStatus.Id, deviceStatus.IsConnected);
            _fallbackListManager.SetWirelessDeviceSupportedState(deviceStatus.Id, isSupported: true);

            // During the initializing window, or while the trigger is disabled, only the states
            // are updated and no routing changes.
            if (IsWirelessTriggerActive)
            {
                if (deviceStatus.IsConnected)
                {
                    OnDeviceConnection(deviceStatus.Id);
                }
                else
                {
                    OnDeviceDisconnect(deviceStatus.Id);
                }
            }
        }

        private void OnDeviceStateEvent(object? sender, DeviceStateEventArgs e)
        {
            // Invalid or VAD devices are ignored. Any state not listed below is also ignored.
            if (IsValidDevice(e.DeviceID))
            {
                try
                {
                    switch (e.State)
                    {
                        case State.NotActive:
                        case State.Disabled:
                        case State.NotPlugged:
                            // Marks the device inactive and clears its wireless flags if it had
                            // them, then falls back every role currently routed to it.
                            SetDeviceActiveState(e.DeviceID, isActive: false);

                            if (_fallbackListManager.GetWirelessDeviceSupportedState(e.DeviceID))
                            {
                                _fallbackListManager.SetWirelessDeviceConnectedState(e.DeviceID, isConnected: false);
                                _fallbackListManager.SetWirelessDeviceSupportedState(e.DeviceID, isSupported: false);
                            }

                            OnDeviceDisconnect(e.DeviceID);
                            break;
                        case State.Active:
                            SetDeviceActiveState(e.DeviceID, isActive: true);

                            // The engine decides whether this device uses wireless signalling, and
                            // the answer is stored before routing.
                            bool isWirelessSupported = _engineCommunicationService.GetEngineDeviceData(e.DeviceID).IsWirelessSteelseriesSupported;
                            _fallbackListManager.SetWirelessDeviceSupportedState(e.DeviceID, isSupported: isWirelessSupported);

                            // A wireless-capable device with the trigger enabled waits for the
                            // wireless connection event before it is routed. The check uses the
                            // enabled setting rather than the active state, so this waiting also
                            // applies during the initializing window.
                            if (isWirelessSupported == false || IsWirelessTriggerEnabled == false)
                            {
                                OnDeviceConnection(e.DeviceID);
                            }
                            break;
                    }
                }
                catch (Exception exception)
                {
                    _logger.Warning(exception, "Cannot update device state");
                }
            }
        }

        private void OnRedirectionDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            DeviceRole role = e.Id.ToRole();

            // An empty new id means the redirection was cleared. The previous record is kept so it
            // can be restored later.
            if (string.IsNullOrEmpty(e.NewDeviceId) == false)
            {
                _fallbackSettingRepository.SetLastSelectedDeviceId(role, e.NewDeviceId);
            }
        }

        /// <summary>
        /// Returns false for an empty id, an unknown device, a failed lookup, or a VAD device.
        /// </summary>
        private bool IsValidDevice(string id)
        {
            AudioDevice? device = GetAudioDevice(id);
            if (device == null)
            {
                return false;
            }

            return device.IsVad == false;
        }

        private AudioDevice? GetAudioDevice(string id)
        {
            try
            {
                // An empty id returns null without a lookup. A failed lookup is logged and also
                // returns null, so callers see a single missing-device signal.
                return string.IsNullOrEmpty(id) ? null : _audioDevicesInformationService.GetAudioDevice(id);
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, "Cannot get audio device " + id);
                return null;
            }
        }

        private List<DeviceRole> GetDeviceDataFlowRoles(DeviceDataFlow dataFlow)
        {
            // Any flow other than Render maps to LoopbackCapture alone, even when _roles does not
            // contain it.
            var roles = new List<DeviceRole> { DeviceRole.LoopbackCapture };

            if (dataFlow == DeviceDataFlow.Render)
            {
                roles = _roles.Where(r => r != DeviceRole.LoopbackCapture).ToList();
            }

            return roles;
        }

        /// <summary>
        /// Called from the add, wireless and state handlers, so the device is registered before its
        /// state flags are set.
        /// </summary>
        private void AddFallbackDevice(string id, bool shouldSyncEngineData)
        {
            _fallbackListManager.AddDevice(id, shouldSyncEngineData);
            LogFallbackDevice("device added", id);
        }

        private void SetDeviceActiveState(string deviceId, bool isActive)
        {
            LogFallbackDevice($"device is active: '{isActive}'", deviceId);
            AddFallbackDevice(deviceId, shouldSyncEngineData: true);
            _fallbackListManager.SetDeviceActiveState(deviceId, isActive);
        }

        /// <summary>
        /// Returns true when the role's last selected device is in its list, passes devicePredicate
        /// and is not excluded. If it is not already the target, it is redirected to. A false
        /// result tells RestoreOrFallbackRedirections to fall back the role. If there is no stored
        /// id, nothing matches and the result is false.
        /// </summary>
        private bool SelectLatestDevice(DeviceRole role, Predicate<FallbackDeviceData> devicePredicate)
        {
            string? lastDeviceId = _fallbackSettingRepository.GetLastSelectedDeviceId(role);
            FallbackDeviceData? deviceData = _fallbackListManager.GetFallbackDevices(role)
                .FirstOrDefault(d => d.Id == lastDeviceId && devicePredicate(d));
            if (deviceData == null || deviceData.IsExcluded)
            {
                return false;
            }

            if (lastDeviceId == _redirectionService.GetDeviceId(role.ToRedirectionId()))
            {
                return true;
            }

            _redirectionService.SetDeviceId(role.ToRedirectionId(), lastDeviceId);
            LogFallbackDevice($"'{role}' target restored", lastDeviceId, role);
            return true;
        }

        /// <summary>
        /// With fallback disabled, the role's redirection is cleared. Otherwise it moves to the
        /// next available device after the current one, or is cleared if there is none.
        /// </summary>
        private void Fallback(DeviceRole role)
        {
            if (IsEnabled == false)
            {
                SetRedirection(role, string.Empty);
                return;
            }

            string? currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
            FallbackDeviceData? newDevice =
                _fallbackDeviceProvider.GetNextAvailableFallbackDevice(role, currentDeviceId, IsWirelessTriggerActive);
            SetRedirection(role, newDevice?.Id ?? string.Empty);
        }

        /// <summary>
        /// Decides whether a newly connected device should take over a role. Excluded devices never
        /// do. A missing or inactive current device is always replaced. Otherwise the new device
        /// wins only if it ranks at or above the current one: with the current device at position
        /// 2, a new device at 1 takes over and one at 3 does not. With fallback disabled, only the
        /// last selected active device is restored.
        /// </summary>
        private void FallbackOnDevice(DeviceRole role, string deviceId)
        {
            try
            {
                if (IsEnabled)
                {
                    bool isExcluded = _fallbackListManager.IsDeviceExcluded(role, deviceId);
                    if (isExcluded)
                    {
                        return;
                    }

                    string? currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
                    if (string.IsNullOrEmpty(currentDeviceId) ||
                        _audioDevicesInformationService.GetActiveAudioDevice(currentDeviceId) == null)
                    {
                        SetRedirection(role, deviceId);
                    }
                    else
                    {
                        int currentDevicePosition = _fallbackListManager.GetDevicePosition(role, currentDeviceId);
                        if (_fallbackListManager.GetDevicePosition(role, deviceId) <= currentDevicePosition)
                        {
                            SetRedirection(role, deviceId);
                        }
                    }
                }
                else
                {
                    _ = SelectLatestDevice(role, IsActive);
                }
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, $"Cannot set {role} redirection to device with id: {deviceId}");
            }
        }

        /// <summary>
        /// Render devices are considered for every render role. Any other device is considered only
        /// for LoopbackCapture.
        /// </summary>
        private void OnDeviceConnection(string deviceId)
        {
            AudioDevice? audioDevice = GetAudioDevice(deviceId);
            if (audioDevice == null)
            {
                _logger.Warning("Cannot handle device connection of " + deviceId);
                return;
            }

            LogFallbackDevice("device connected", deviceId);
            if (audioDevice.DataFlow == DeviceDataFlow.Render)
            {
                foreach (DeviceRole role in _roles.Where(r => r != DeviceRole.LoopbackCapture))
                {
                    FallbackOnDevice(role, deviceId);
                }
            }
            else
            {
                FallbackOnDevice(DeviceRole.LoopbackCapture, deviceId);
            }
        }

        private void SetRedirection(DeviceRole role, string deviceId)
        {
            // Does nothing when the target is unchanged, so no log entry or setting write happens.
            if (deviceId != _redirectionService.GetDeviceId(role.ToRedirectionId()))
            {
                _redirectionService.SetDeviceId(role.ToRedirectionId(), deviceId);
                LogFallbackDevice($"'{role}' target set", deviceId, role);
                // Empty ids clear the route but keep the stored last selection, so a later restore
                // can find it again.
                if (string.IsNullOrEmpty(deviceId) == false)
                {
                    _fallbackSettingRepository.SetLastSelectedDeviceId(role, deviceId);
                }
            }
        }

        private void RestoreOrFallbackRedirections(Predicate<FallbackDeviceData> devicePredicate)
        {
            // The query is lazy. Each role's restore attempt runs as the foreach reaches it,
            // immediately before that role's Fallback.
            IEnumerable<DeviceRole> rolesToFallback = _roles.Where(role => SelectLatestDevice(role, devicePredicate) == false);

            foreach (DeviceRole role in rolesToFallback)
            {
                Fallback(role);
            }
        }

        private void OnDeviceDisconnect(string deviceId)
        {
            LogFallbackDevice("device disconnected", deviceId);

            // Also evaluated lazily. Each role's current target is read as the loop reaches it,
            // and only roles routed to the disconnected device fall back.
            IEnumerable<DeviceRole> rolesWithDeviceConnected =
                _roles.Where(role => deviceId == _redirectionService.GetDeviceId(role.ToRedirectionId()));

            foreach (DeviceRole role in rolesWithDeviceConnected)
            {
                Fallback(role);
            }
        }

        private bool IsDeviceHwIdExcluded(DeviceRole role, string deviceId)
        {
            try
            {
                AudioDevice? device = GetAudioDevice(deviceId);

                if (device != null)
                {
                    // Requires the HwId to be excluded for the role and every other instance of it
                    // to be excluded. All over an empty sequence is true, so a sole instance whose
                    // HwId is excluded counts as excluded.
                    return _fallbackListManager.IsHwIdExcluded(role, device.HwId) &&
                           _fallbackListManager.GetFallbackDevices(role)
                               .Where(d => d.HwId == device.HwId && d.Id != deviceId)
                               .All(d => d.IsExcluded);
                }
            }
            catch (Exception exception)
            {
                _logger.Debug(exception, "Cannot get whether the hwId and all of its instances are excluded");
                return false;
            }

            return false;
        }

        private static bool IsActive(FallbackDeviceData deviceData)
        {
            return deviceData.IsActive;
        }

        private bool IsWirelessFallbackCompatible(FallbackDeviceData deviceData)
        {
            // True for an active device unless the wireless trigger is active and the device is
            // wireless-capable but disconnected. For example, an active headset reported
            // disconnected while the trigger is active fails this check and is not restored.
            return IsActive(deviceData) && (IsWirelessTriggerActive == false || deviceData.IsSteelseriesWirelessSupported == false ||
                                            deviceData.IsSteelseriesWirelessConnected);
        }

        private IEnumerable<ExtendedFallbackDeviceData> GetFallbackDevices(DeviceRole role)
        {
            string currentDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());

            // The provider builds the extended list relative to the role's current target.
            return _fallbackDeviceProvider.GetExtendedFallbackDevices(role, currentDeviceId, IsEnabled && IsWirelessTriggerActive);
        }

        private List<string> GetSameHwidDevicesIds(DeviceRole role, string deviceId)
        {
            // Returns the other ids in the role's list that share the device's HwId, excluding the
            // device itself. The result is empty if the device is not in the list.
            List<FallbackDeviceData> list = _fallbackListManager.GetFallbackDevices(role).ToList();

            FallbackDeviceData? device = list.Find(d => d.Id == deviceId);
            if (device == null)
            {
                return new List<string>();
            }

            return list.FindAll(d => d.HwId == device.HwId && d.Id != device.Id).Select(d => d.Id).ToList();
        }

        /// <summary>
        /// Logs one tab-indented line per device, either for every role or only for the given role.
        /// </summary>
        private void LogFallbackDevices(
            string context,
            DeviceRole? role = null)
        {
            var logLines = new List<string>();

            IEnumerable<DeviceRole> roles = _fallbackListManager.FallbackDeviceRoles
                .Where(r => role == null || r == role);

            foreach (DeviceRole deviceRole in roles)
            {
                IEnumerable<FallbackDeviceData> fallbackDevices = _fallbackListManager.GetFallbackDevices(deviceRole);

                foreach (FallbackDeviceData fallbackDevice in fallbackDevices)
                {
                    logLines.Add($"\t{ToDeviceLog(fallbackDevice)}");
                }
            }

            _logger.Information($"Fallback: {context}:{Environment.NewLine}{string.Join(Environment.NewLine, logLines)}");
        }

        private void LogFallbackDevice(
            string context,
            string deviceId,
            DeviceRole? role = null)
        {
            string roleLog = role == null ? string.Empty : $" ({role})";
            // The detailed form needs both a role and a non-empty id. It looks the record up with
            // First, which throws if the id is not in that role's list.
            string deviceIdLog = !string.IsNullOrEmpty(deviceId) && role.HasValue
                ? ToDeviceLog(deviceId, role.Value)
                : ToDeviceLog(deviceId);

            _logger.Information($"Fallback: {context}{roleLog}{Environment.NewLine}\t{deviceIdLog}");
        }

        private string ToDeviceLog(
            string deviceId,
            DeviceRole role)
        {
            return ToDeviceLog(_fallbackListManager.GetFallbackDevices(role).First(id => id.Id == deviceId));
        }

        private static string ToDeviceLog(
            FallbackDeviceData fallbackDeviceData)
        {
            // Prints included as the negation of IsExcluded.
            return $"{{ id: '{fallbackDeviceData.Id}'; hwid: '{fallbackDeviceData.HwId}'; active: '{fallbackDeviceData.IsActive}'; included: '{!fallbackDeviceData.IsExcluded}' }}";
        }

        private static string ToDeviceLog(
            string deviceId)
        {
            // An empty or null id prints as {}.
            return string.IsNullOrEmpty(deviceId) ? "{}" : $"{{ id: '{deviceId}' }}";
        }

        private void LogFallbackOptions(
            string context)
        {
            // Logs the raw stored settings rather than the gated getters. With IsEnabled false,
            // the stored sub-settings still show their own values.
            var logState = new Dictionary<string, string>
            {
                { "is-enabled", _fallbackSettingRepository.IsEnabled.ToString() },
                { "is-wireless-trigger-enabled", _fallbackSettingRepository.IsWirelessTriggerEnabled.ToString() },
                { "is-wireless-trigger-initializing", _isWirelessTriggerInitializing.ToString() },
                { "is-fallback-on-reboot-enabled", _fallbackSettingRepository.IsFallbackOnRebootEnabled.ToString() }
            };
            var logBuilder = new System.Text.StringBuilder("Fallback options: " + context + Environment.NewLine);

            // Each key is left-aligned in a 30-character column so the values line up.
            logBuilder.AppendJoin(Environment.NewLine, logState.Select(x => $"\t{x.Key,-30} : {x.Value}"));
            _logger.Information(logBuilder.ToString());
        }
    }
}
