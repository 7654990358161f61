/*
 * Keeps each device role's audio redirection target on the best available device in a per-role
 * priority list. It does this when devices are added, change state, are removed or change wireless
 * connection, and when the system resumes. The constructor subscribes to these events, computes
 * the first redirections from the stored settings, logs them, and starts a grace period during
 * which the wireless trigger counts as inactive. The public operations edit the lists through the
 * list manager (exclude, include, reorder, link) and return refreshed views. When an edit or an
 * event leaves a role pointing at an unusable device, Fallback picks the next one. SetRedirection
 * records each chosen device as the role's last selection, which SelectLatestDevice later uses to
 * restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Fallback.DeviceHelper;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Fallback.SettingRepository;
using QuaraTix.Services.PowerMonitoring;

namespace QuaraTix.Services.Fallback
{
    /// <summary>
    /// Service that handles automatic fallback to another device when a device is disconnected,
    /// based on a given device priority order.
    /// </summary>
    public class FallbackService : IFallbackService, IDisposable
    {
        /// <summary>
        /// Position 0 is the front of a role's list. Onboarding devices and newly added devices are
        /// moved here.
        /// </summary>
        private const int HighestPriority = 0;

        private readonly ILogger _logger;
        private readonly IFallbackListManager _fallbackListManager;
        private readonly IFallbackSettingRepository _fallbackSettingRepository;
        private readonly IPowerMonitoringService _powerMonitoringService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IFallbackDeviceHelper _fallbackDeviceHelper;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Captured once from the list manager. Every per-role loop in this class walks this
        /// collection. ChatCapture is treated as the only capture role, and every other role is a
        /// render role.
        /// </summary>
        private readonly IEnumerable<DeviceRole> _roles;
        /// <summary>
        /// For this long after construction or resume, the wireless trigger is inactive even when
        /// it is enabled.
        /// </summary>
        private readonly TimeSpan _defaultWirelessInitializationDelay = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Set to true before the delay task starts and to false by that task when the delay ends.
        /// While it is true, IsWirelessTriggerActive is false. Wireless connection events then only
        /// update list state, and the device helper is asked for devices without wireless
        /// filtering.
        /// </summary>
        private bool _isWirelessTriggerInitializing;
        /// <summary>
        /// True only while SetupOnboardingDevices is running. The delayed wireless task reads it
        /// and skips its resync so that it does not override onboarding choices made at that
        /// moment.
        /// </summary>
        private bool _isOnboardingSetupInProgress;
        /// <summary>
        /// Makes Dispose idempotent, so repeated calls do not unsubscribe twice.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Instantiate a <see cref="FallbackService" />.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="fallbackListManager">FallbackListManager.</param>
        /// <param name="fallbackSettingRepository">FallbackSettingRepository.</param>
        /// <param name="powerMonitoringService">PowerMonitoring service.</param>
        /// <param name="engineCommunicationService">EngineCommunicationService.</param>
        /// <param name="fallbackDeviceHelper"> <see cref="FallbackDeviceHelper" />.</param>
        /// <param name="analyticsService">Analytics service.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if any of the given parameters is <code>null</code>.
        /// </exception>
        public FallbackService(
            ILogger logger,
            IFallbackListManager fallbackListManager,
            IFallbackSettingRepository fallbackSettingRepository,
            IPowerMonitoringService powerMonitoringService,
            IEngineCommunicationService engineCommunicationService,
            IFallbackDeviceHelper fallbackDeviceHelper,
            IAnalyticsService analyticsService)
        {
            // Every dependency is required. A null argument fails construction before any event
            // subscription happens.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _fallbackListManager = fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
            _fallbackSettingRepository = fallbackSettingRepository ?? throw new ArgumentNullException(nameof(fallbackSettingRepository));
            _powerMonitoringService = powerMonitoringService ?? throw new ArgumentNullException(nameof(powerMonitoringService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _fallbackDeviceHelper = fallbackDeviceHelper ?? throw new ArgumentNullException(nameof(fallbackDeviceHelper));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));

            // Roles are read once. Later changes to the list manager's role set are not seen by
            // the per-role loops.
            _roles = _fallbackListManager.FallbackDeviceRoles;

            // Handlers are attached first. Initialize then restores or falls back each role. Both
            // snapshots are logged, and only then does the wireless grace period begin.
            StartMonitoring();
            Initialize();
            LogFallbackOptions("initialization");
            LogFallbackDevices("initialization");

            LaunchWirelessTriggerInitializing();
        }

        /// <inheritdoc />
        public bool IsEnabled
        {
            get => _fallbackSettingRepository.IsEnabled;
            set
            {
                // Writes and logs only on a real change. Changing the flag does not redirect any
                // role by itself.
                if (_fallbackSettingRepository.IsEnabled == value)
                {
                    return;
                }

                _fallbackSettingRepository.IsEnabled = value;
                LogFallbackOptions("is-enabled");
            }
        }

        /// <inheritdoc />
        public bool IsWirelessTriggerEnabled
        {
            // The stored wireless flag only takes effect while fallback as a whole is enabled. The
            // setter compares against the stored value, not this gated getter, so the flag can be
            // stored while fallback is disabled.
            get => IsEnabled && _fallbackSettingRepository.IsWirelessTriggerEnabled;
            set
            {
                if (_fallbackSettingRepository.IsWirelessTriggerEnabled == value)
                {
                    return;
                }

                _fallbackSettingRepository.IsWirelessTriggerEnabled = value;
                LogFallbackOptions("is-wireless-trigger-enabled");
            }
        }

        /// <summary>
        /// Wireless filtering applies only when the trigger is enabled and the startup or resume
        /// grace period has ended.
        /// </summary>
        private bool IsWirelessTriggerActive => IsWirelessTriggerEnabled && !_isWirelessTriggerInitializing;

        /// <inheritdoc />
        public bool IsFallbackOnRebootEnabled
        {
            // Gated by IsEnabled in the same way. Initialize and the delayed wireless task use
            // this value to choose between full restore-or-fallback and plain restoring.
            get => IsEnabled && _fallbackSettingRepository.IsFallbackOnRebootEnabled;
            set
            {
                if (_fallbackSettingRepository.IsFallbackOnRebootEnabled == value)
                {
                    return;
                }

                _fallbackSettingRepository.IsFallbackOnRebootEnabled = value;
                this.LogFallbackOptions("is-fallback-on-reboot-enabled");
            }
        }

        /// <inheritdoc />
        public void SetupOnboardingDevices(IDictionary<DeviceRole, string> devices)
        {
            // A null dictionary throws, but an empty one simply changes nothing.
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices), "cannot be null or empty");
            }

            // Raised for the whole loop so that a delayed wireless resync firing meanwhile does
            // not replace these selections.
            _isOnboardingSetupInProgress = true;
            try
            {
                // Entries whose role is not managed here, or whose id the helper rejects, are
                // skipped. Each remaining device is put first in its role's list and becomes that
                // role's target at once.
                foreach (var role in devices.Keys)
                {
                    var id = devices[role];
                    if (!_roles.Contains(role) || !_fallbackDeviceHelper.IsValidDevice(id))
                    {
                        continue;
                    }

                    _fallbackListManager.SetDevicePosition(role, id, HighestPriority);
                    _fallbackDeviceHelper.SetRedirectionDeviceId(role, id);
                    LogFallbackDevice("onboarding", id, role);
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining entries. Entries already applied stay in place,
                // and the exception is logged rather than rethrown.
                _logger.Warning(e, "Cannot setup onboarding redirections");
            }
            finally
            {
                // Cleared even after a failure, so the delayed wireless resync is never blocked
                // permanently.
                _isOnboardingSetupInProgress = false;
            }
        }

        /// <inheritdoc />
        public IEnumerable<ExtendedFallbackDeviceData> ExcludeDevice(DeviceRole role, string deviceId)
        {
            // Collects every id excluded by this call, the device and its same-hardware siblings,
            // so the current-target check below covers all of them.
            List<string> excludedDevices = [deviceId];

            _fallbackListManager.Exclude(role, deviceId);
            this.LogFallbackDevice("device excluded", deviceId, role);

            // Siblings are devices in this role's list that share the device's hardware id. If the
            // device itself is not in the list, there are none.
            foreach (var sameHwdDeviceId in GetSameHwidDevicesIds(role, deviceId))
            {
                _fallbackListManager.Exclude(role, sameHwdDeviceId);
                excludedDevices.Add(sameHwdDeviceId);
                this.LogFallbackDevice($"device excluded by hwid; ref='{deviceId}'", sameHwdDeviceId, role);
            }

            // If the role is currently redirected to any id just excluded, Fallback moves it to
            // the next available device, or clears it when fallback is disabled or nothing is
            // available.
            var currentIdDevice = _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role);
            if (excludedDevices.Contains(currentIdDevice))
            {
                Fallback(role);
            }

            return GetFallbackDevices(role);
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> GetFallbackDevices() =>
            _fallbackListManager.FallbackDeviceRoles
            .ToDictionary(
                role => role,
                role => GetFallbackDevices(role));

        /// <inheritdoc />
        public IEnumerable<ExtendedFallbackDeviceData> IncludeDevice(DeviceRole role, string sourceDeviceId, string destinationDeviceId)
        {
            // Only a device that is currently excluded is included and moved. Otherwise the
            // current view is returned and the order is left unchanged.
            if (!_fallbackListManager.IsDeviceExcluded(role, sourceDeviceId))
            {
                return GetFallbackDevices(role);
            }

            _fallbackListManager.IncludeDevice(role, sourceDeviceId);
            this.LogFallbackDevice("device included", sourceDeviceId, role);

            // The source and then each same-hardware sibling are placed relative to the same
            // destination, one after another. The returned view is the one produced by the last
            // move.
            var deviceData = SetDevicePosition(role, sourceDeviceId, destinationDeviceId);
            foreach (var sameHdwDeviceId in GetSameHwidDevicesIds(role, sourceDeviceId))
            {
                // Siblings are included whether or not they were excluded before.
                _fallbackListManager.IncludeDevice(role, sameHdwDeviceId);
                deviceData = SetDevicePosition(role, sameHdwDeviceId, destinationDeviceId);
                this.LogFallbackDevice($"device included by hwid; ref='{sourceDeviceId}'", sameHdwDeviceId, role);
            }

            return deviceData;
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> ExcludeDeviceFromAll(string deviceId)
        {
            // The audio device is resolved only to learn its data flow, which decides the roles to
            // edit. An unknown id logs a warning and returns the lists unchanged.
            var device = _fallbackDeviceHelper.GetAudioDevice(deviceId);
            if (device == null)
            {
                _logger.Warning("cannot exclude all: " + deviceId + " is not found");
                return GetFallbackDevices();
            }

            LogFallbackDevice($"excluding device from all {device.DataFlow}", deviceId);

            // Each ExcludeDevice call may trigger a fallback for its role if that role's current
            // target is excluded.
            var roles = GetDeviceDataFlowRoles(device.DataFlow);
            foreach (var role in roles)
            {
                ExcludeDevice(role, deviceId);
            }

            return GetFallbackDevices();
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> IncludeDeviceInAll(
            string sourceDeviceId,
            string destinationDeviceId)
        {
            // Same lookup as ExcludeDeviceFromAll. An unknown source id leaves every list
            // unchanged.
            var device = _fallbackDeviceHelper.GetAudioDevice(sourceDeviceId);
            if (device == null)
            {
                _logger.Warning("cannot include all: " + sourceDeviceId + " is not found");
                return GetFallbackDevices();
            }

            LogFallbackDevice($"including device in all {device.DataFlow}", sourceDeviceId);

            // Each role is handled by IncludeDevice, so roles in which the source is not excluded
            // are left alone.
            var roles = GetDeviceDataFlowRoles(device.DataFlow);
            foreach (var role in roles)
            {
                IncludeDevice(role, sourceDeviceId, destinationDeviceId);
            }

            return GetFallbackDevices();
        }

        /// <inheritdoc />
        public IEnumerable<ExtendedFallbackDeviceData> SetDevicePosition(DeviceRole role, string sourceDeviceId, string destinationDeviceId)
        {
            // A null or empty destination means the source is moved to the end of the role's list.
            if (string.IsNullOrEmpty(destinationDeviceId))
            {
                _fallbackListManager.SetDevicePositionToLast(role, sourceDeviceId);
                LogFallbackDevices($"moved '{role}' device '{sourceDeviceId}' last", role);
                return GetFallbackDevices(role);
            }

            // Both indices are read before the move. Example: source at 1 and destination at 4
            // gives position 3, because moving down subtracts one. Source at 5 and destination at
            // 2 gives position 2, because moving up keeps the destination index.
            var sourcePriority = _fallbackListManager.GetDevicePosition(role, sourceDeviceId);
            var destinationPriority = _fallbackListManager.GetDevicePosition(role, destinationDeviceId);

            var position = (sourcePriority < destinationPriority) ? destinationPriority - 1 : destinationPriority;
            _fallbackListManager.SetDevicePosition(role, sourceDeviceId, position);
            LogFallbackDevices($"moved '{role}' device '{sourceDeviceId}' to '{position}'", role);

            return GetFallbackDevices(role);
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> SetDevicePositionInAll(
            string sourceDeviceId,
            string destinationDeviceId)
        {
            // Reordering in all roles needs the data flow to know which roles hold the device. An
            // unknown id returns the lists unchanged.
            var device = _fallbackDeviceHelper.GetAudioDevice(sourceDeviceId);
            if (device == null)
            {
                _logger.Warning("cannot set device position: " + sourceDeviceId + " not found");
                return GetFallbackDevices();
            }

            var roles = GetDeviceDataFlowRoles(device.DataFlow);

            foreach (var role in roles)
            {
                SetDevicePosition(role, sourceDeviceId, destinationDeviceId);
            }

            return GetFallbackDevices();
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> Link(DeviceRole sourceRole)
        {
            // ChatCapture cannot be a link source, so the lists are returned unchanged.
            if (sourceRole == DeviceRole.ChatCapture)
            {
                return GetFallbackDevices();
            }

            // After the render roles are linked from the source role, the views are read once.
            // Each render role whose current target now shows as excluded is sent to Fallback. The
            // returned value is this snapshot, taken before any such fallback.
            _fallbackListManager.LinkAllRenderRoles(sourceRole);
            var modifiedFallbackDevices = GetFallbackDevices();

            foreach (var role in _roles.Where(r => r != DeviceRole.ChatCapture))
            {
                // For a KeyValuePair, FirstOrDefault yields a default pair with a null Value when
                // the role is absent, so such roles are skipped.
                var fallbackDevices = modifiedFallbackDevices.FirstOrDefault(x => x.Key == role).Value;
                if (fallbackDevices == null)
                {
                    continue;
                }

                var currentDeviceId = _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role);
                var currentFallbackDevice = fallbackDevices.FirstOrDefault(x => x.Id == currentDeviceId);
                // The property pattern matches only a non-null entry that is excluded. A current
                // target missing from the view is left as it is.
                if (currentFallbackDevice is { IsExcluded: true })
                {
                    this.Fallback(role);
                }
            }

            return modifiedFallbackDevices;
        }

        /// <inheritdoc />
        public FallbackDeviceData SetNextDevice(DeviceRole role)
        {
            // The helper picks the next device after the current one, filtering by wireless
            // connection only when the trigger is active. A null result leaves the redirection
            // unchanged and is returned to the caller.
            var deviceData = _fallbackDeviceHelper.GetNextAvailableFallbackDevice(role, IsWirelessTriggerActive);
            if (deviceData != null)
            {
                SetRedirection(role, deviceData.Id);
            }

            return deviceData;
        }

        /// <inheritdoc />
        public FallbackDeviceData SetPreviousDevice(DeviceRole role)
        {
            // Mirror of SetNextDevice that walks the list backwards. A null result also leaves the
            // redirection unchanged.
            var deviceData = _fallbackDeviceHelper.GetPreviousAvailableFallbackDevice(role, IsWirelessTriggerActive);
            if (deviceData != null)
            {
                SetRedirection(role, deviceData.Id);
            }

            return deviceData;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing">Will dispose manager resources if true.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here without touching the event sources again.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Detaching the handlers stops the event sources from calling into this instance
                // after disposal.
                this.StopMonitoring();
            }

            _disposed = true;
        }

        private void StartMonitoring()
        {
            // The timing scope wraps all six subscriptions. Any handler added here must also be
            // removed in StopMonitoring.
            using (_logger.TimeAnalysis(null, nameof(this.StartMonitoring)))
            {
                _fallbackDeviceHelper.DeviceAddedEvent += OnDeviceAddedEvent;
                _fallbackDeviceHelper.DeviceStateEvent += OnDeviceStateEvent;
                _fallbackDeviceHelper.DeviceRemovedEvent += OnDeviceRemovedEvent;
                _fallbackDeviceHelper.RedirectionDeviceChanged += OnRedirectionDeviceChanged;
                _powerMonitoringService.ResumeEvent += OnResume;
                _engineCommunicationService.WirelessConnectionStatusChanged += WirelessDeviceConnectionChangedEventHandler;
            }
        }

        /// <summary>
        /// Must remove exactly the handlers added by StartMonitoring, or the event sources would
        /// keep calling this instance.
        /// </summary>
        private void StopMonitoring()
        {
            using (_logger.TimeAnalysis(null, nameof(this.StopMonitoring)))
            {
                _fallbackDeviceHelper.DeviceAddedEvent -= OnDeviceAddedEvent;
                _fallbackDeviceHelper.DeviceStateEvent -= OnDeviceStateEvent;
                _fallbackDeviceHelper.DeviceRemovedEvent -= OnDeviceRemovedEvent;
                _fallbackDeviceHelper.RedirectionDeviceChanged -= OnRedirectionDeviceChanged;
                _powerMonitoringService.ResumeEvent -= OnResume;
                _engineCommunicationService.WirelessConnectionStatusChanged -= WirelessDeviceConnectionChangedEventHandler;
            }
        }

        private void Initialize()
        {
            // With reboot fallback on, each role gets its last selected device if that device is
            // active, and otherwise the next fallback device. With it off, only the restore is
            // attempted, and roles whose device cannot be restored keep their current target.
            if (IsFallbackOnRebootEnabled)
            {
                this.RestoreOrFallbackRedirections(IsActive);
            }
            else
            {
                foreach (var role in _roles)
                {
                    SelectLatestDevice(role, IsActive);
                }
            }
        }

        private void LaunchWirelessTriggerInitializing()
        {
            // Raised before the task starts, so from this point the wireless trigger is inactive
            // until the delay ends. Calling this again on resume starts a new delay task.
            _isWirelessTriggerInitializing = true;
            this.LogFallbackOptions("is-wireless-trigger-initializing");

            // The task is not awaited, so the constructor and OnResume return at once. After the
            // delay it clears the flag, logs, and, if reboot fallback is on, re-evaluates the
            // redirections with the wireless-aware predicate.
            _ = Task.Run(async () =>
            {
                await Task.Delay(_defaultWirelessInitializationDelay).ConfigureAwait(false);
                _isWirelessTriggerInitializing = false;
                this.LogFallbackOptions("is-wireless-trigger-initializing");
                _logger.Information("Wireless fallback trigger is ready");

                if (IsFallbackOnRebootEnabled)
                {
                    // Skips the resync while onboarding is writing its own selections.
                    this.SyncEngineDeviceData(withFallback: !_isOnboardingSetupInProgress);
                }
            });
        }

        /// <summary>
        /// Runs the same start-up sequence again after resume. Exceptions are logged as errors
        /// instead of propagating into the power monitor that raised the event.
        /// </summary>
        private void OnResume(object sender, EventArgs e)
        {
            try
            {
                Initialize();
                LaunchWirelessTriggerInitializing();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Fails to run fallback initialization on resume");
            }
        }

        private void SyncEngineDeviceData(bool withFallback)
        {
            // Returns unless reboot fallback is on and the caller allows a fallback.
            if (!(IsFallbackOnRebootEnabled && withFallback))
            {
                return;
            }

            // Uses IsWirelessFallbackCompatible, which is stricter than IsActive. It rejects a
            // wireless-capable device that is not wirelessly connected while the trigger is
            // active.
            this.RestoreOrFallbackRedirections(IsWirelessFallbackCompatible);
        }

        private void OnDeviceAddedEvent(object sender, DeviceEventArgs e)
        {
            // Invalid devices are ignored entirely. Valid ones are added to the lists with engine
            // data sync before their data flow is checked.
            if (!_fallbackDeviceHelper.IsValidDevice(e.DeviceID))
            {
                return;
            }

            AddFallbackDevice(e.DeviceID, true);

            DeviceDataFlow dataFlow;
            // If the audio device cannot be read or is missing, the handler stops quietly. The
            // device stays added but is not positioned in any role.
            try
            {
                var device = _fallbackDeviceHelper.GetAudioDevice(e.DeviceID);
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

            // A render device is placed in every render role and any other device only in
            // ChatCapture. No redirection changes here, because connection is handled by the state
            // and wireless events.
            if (dataFlow == DeviceDataFlow.Render)
            {
                foreach (var role in _roles.Where(r => r != DeviceRole.ChatCapture))
                {
                    ExcludeOrSetFirst(role, e.DeviceID);
                }
            }
            else
            {
                ExcludeOrSetFirst(DeviceRole.ChatCapture, e.DeviceID);
            }
        }

        private void ExcludeOrSetFirst(DeviceRole role, string deviceId)
        {
            try
            {
                // A device whose hardware id is excluded, and whose every sibling in the role is
                // excluded too, stays excluded instead of being promoted to the front.
                if (IsDeviceHwIdExcluded(role, deviceId))
                {
                    _fallbackListManager.Exclude(role, deviceId);
                    return;
                }

                _fallbackListManager.SetDevicePosition(role, deviceId, position: HighestPriority);
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the list manager is logged as the device
                // missing from that role's list, and the handler continues.
                _logger.Warning($"Fallback: device '{deviceId}' not found in fallback list for '{role}'");
            }
        }

        private void WirelessDeviceConnectionChangedEventHandler(object sender, WirelessConnectionStatusEventArgs deviceStatus)
        {
            // Every wireless status change is recorded on the device's list entry, which is
            // created without engine sync if needed, and the device is marked as
            // wireless-supported.
            LogFallbackDevice($"Wireless is '{deviceStatus.IsConnected}'", deviceStatus.Id);

            AddFallbackDevice(deviceStatus.Id, shouldSyncEngineData: false);
            _fallbackListManager.SetWirelessDeviceConnectedState(deviceStatus.Id, deviceStatus.IsConnected);
            _fallbackListManager.SetWirelessDeviceSupportedState(deviceStatus.Id, true);

            // During the grace period, or when the trigger is disabled, only the state is recorded
            // and no redirection changes.
            if (!IsWirelessTriggerActive)
            {
                return;
            }

            if (deviceStatus.IsConnected)
            {
                OnDeviceConnection(deviceStatus.Id);
            }
            else
            {
                OnDeviceDisconnect(deviceStatus.Id);
            }
        }

        private void OnDeviceStateEvent(object sender, DeviceStateEventArgs e)
        {
            // Invalid devices are ignored. Failures inside the switch are logged as warnings so
            // that one bad device does not break event delivery.
            if (!_fallbackDeviceHelper.IsValidDevice(e.DeviceID))
            {
                return;
            }

            try
            {
                switch (e.State)
                {
                    case State.Active:
                        // The device is marked active, and the engine is asked whether it supports
                        // wireless. A wireless-capable device with the trigger enabled waits for
                        // its wireless connection event instead of being connected here.
                        SetDeviceActiveState(e.DeviceID, true);
                        var isWirelessSupported = _engineCommunicationService.GetEngineDeviceData(e.DeviceID).IsWirelessSteelseriesSupported;
                        _fallbackListManager.SetWirelessDeviceSupportedState(e.DeviceID, isWirelessSupported);
                        if (!isWirelessSupported || !IsWirelessTriggerEnabled)
                        {
                            OnDeviceConnection(e.DeviceID);
                        }

                        break;

                    case State.Unplugged:
                    case State.Disabled:
                    case State.Notpresent:
                        // Unplugged, disabled and absent devices all count as disconnected.
                        // Wireless flags are cleared so that a later plain reconnect is not
                        // treated as wireless. Other states are ignored.
                        SetDeviceActiveState(e.DeviceID, false);
                        if (_fallbackListManager.GetWirelessDeviceSupportedState(e.DeviceID))
                        {
                            _fallbackListManager.SetWirelessDeviceConnectedState(e.DeviceID, false);
                            _fallbackListManager.SetWirelessDeviceSupportedState(e.DeviceID, false);
                        }

                        OnDeviceDisconnect(e.DeviceID);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Cannot update device state");
            }
        }

        private void OnDeviceRemovedEvent(object sender, DeviceEventArgs e)
        {
            // Roles targeting the device are redirected before it is removed from the lists.
            OnDeviceDisconnect(e.DeviceID);
            _fallbackListManager.RemoveDevice(e.DeviceID);
        }

        private void OnRedirectionDeviceChanged(object sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            // A redirection change made outside this class is recorded as the role's last
            // selection. An empty new id is not recorded, so the previous last selection is kept.
            var role = e.Id.ToRole();
            if (!string.IsNullOrEmpty(e.NewDeviceId))
            {
                SetLastSelectedDevice(role, e.NewDeviceId);
            }
        }

        private List<DeviceRole> GetDeviceDataFlowRoles(DeviceDataFlow dataFlow)
        {
            // Render devices belong to every role except ChatCapture, and any other data flow belongs
            // to ChatCapture only.
            var roles = new List<DeviceRole> { DeviceRole.ChatCapture };
            if (dataFlow == DeviceDataFlow.Render)
            {
                roles = _roles.Where(r => r != DeviceRole.ChatCapture).ToList();
            }

            return roles;
        }

        /// <summary>
        /// Logs only when the list manager reports that the device was added. The flag controls
        /// whether engine data is synced for it.
        /// </summary>
        private void AddFallbackDevice(string id, bool shouldSyncEngineData)
        {
            if (_fallbackListManager.AddDevice(id, shouldSyncEngineData))
            {
                this.LogFallbackDevice("device added", id);
            }
        }

        private void SetDeviceActiveState(string deviceId, bool isActive)
        {
            // The device is added first if needed, so its active state can be set on an existing
            // list entry.
            this.LogFallbackDevice($"device is active: '{isActive}'", deviceId);

            AddFallbackDevice(deviceId, true);
            _fallbackListManager.SetDeviceActiveState(deviceId, isActive);
        }

        /// <summary>
        /// Redirect device if the device supports fallback instead of latest device.
        /// </summary>
        /// <param name="role">Device role.</param>
        /// <param name="devicePredicate">Device condition.</param>
        /// <returns>True when redirected to latest device.</returns>
        private bool SelectLatestDevice(DeviceRole role, Predicate<FallbackDeviceData> devicePredicate)
        {
            // Step one matches the stored id exactly, subject to the predicate. Step two, in
            // GetLastSelectedDevice, matches by hardware id. Example: stored id A with hardware id
            // H, A absent and an active B with id H present, so B is chosen.
            var lastDeviceData = _fallbackSettingRepository.GetLastSelectedDevice(role);
            var latestDevice = _fallbackListManager.GetFallbackDevices(role).FirstOrDefault(d => d.Id == lastDeviceData.MmDeviceId && devicePredicate(d));

            if (latestDevice == null)
            {
                // The analytics event fires whenever a stored id existed but was not found
                // directly, even when no replacement was found (then with empty fields).
                latestDevice = this.GetLastSelectedDevice(role, lastDeviceData, devicePredicate);

                if (!string.IsNullOrEmpty(lastDeviceData.MmDeviceId))
                {
                    _analyticsService.Track(AnalyticsEvent.CreateLastSelectedDeviceNotFoundEvent(
                        role,
                        lastDeviceData,
                        new LastSelectedDevice
                        {
                            MmDeviceId = latestDevice?.Id ?? string.Empty,
                            HardwareId = latestDevice?.HwId ?? string.Empty,
                            DeviceName = latestDevice?.Label ?? string.Empty,
                        }));
                }
            }

            // Returning false tells RestoreOrFallbackRedirections to run Fallback for this role.
            if (latestDevice == null || latestDevice.IsExcluded)
            {
                return false;
            }

            var latestDeviceId = latestDevice.Id;
            var currentDeviceId = _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role);
            // Already the current target, so the method reports success without setting it again.
            if (latestDeviceId == currentDeviceId)
            {
                return true;
            }

            // Sets the target through the helper directly, so this method does not rewrite the
            // stored last selection.
            _fallbackDeviceHelper.SetRedirectionDeviceId(role, latestDeviceId);
            this.LogFallbackDevice($"'{role}' target restored", latestDeviceId, role);
            return true;
        }

        private FallbackDeviceData GetLastSelectedDevice(DeviceRole role, LastSelectedDevice lastDeviceData, Predicate<FallbackDeviceData> devicePredicate)
        {
            // Zero matches gives null, and one match is taken as is. Several matches are narrowed
            // by label, for example two devices with hardware id H labelled Speakers and
            // Headphones with a stored name of Headphones, and no label match gives null.
            var devices = _fallbackListManager.GetFallbackDevices(role)
                .ToList()
                .FindAll(d => d.HwId == lastDeviceData.HardwareId && devicePredicate(d));

            return devices.Count switch
            {
                0 => null,
                1 => devices[0],
                _ => devices.Find(d => d.Label == lastDeviceData.DeviceName)
            };
        }

        /// <summary>
        /// We use this method to replace device that will be disconnected or
        /// when the fallback feature is enabled.
        /// </summary>
        /// <param name="role">Device role.</param>
        private void Fallback(DeviceRole role)
        {
            // With fallback disabled, the role's target is cleared by passing an empty id.
            // Otherwise the next available device is chosen, or the target is cleared when none
            // exists.
            if (!IsEnabled)
            {
                SetRedirection(role, string.Empty);
            }
            else
            {
                var fallbackDevice = _fallbackDeviceHelper.GetNextAvailableFallbackDevice(role, IsWirelessTriggerActive);
                SetRedirection(role, fallbackDevice?.Id ?? string.Empty);
            }
        }

        /// <summary>
        /// We use this method to proceed for device that will be connected.
        /// </summary>
        /// <param name="role">DeviceRole to look for.</param>
        /// <param name="deviceId">Device id to set.</param>
        private void FallbackOnDevice(DeviceRole role, string deviceId)
        {
            try
            {
                // With fallback disabled, a newly connected device does not take over. The role
                // only tries to restore its last selected active device.
                if (!IsEnabled)
                {
                    SelectLatestDevice(role, IsActive);
                    return;
                }

                if (_fallbackListManager.IsDeviceExcluded(role, deviceId))
                {
                    return;
                }

                var currentId = _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role);
                // An empty or inactive current target is replaced by the new device without
                // comparing priorities.
                var isCurrentIdActive = !string.IsNullOrEmpty(currentId) && _fallbackDeviceHelper.IsActiveDevice(currentId);
                if (!isCurrentIdActive)
                {
                    SetRedirection(role, deviceId);
                    return;
                }

                // A lower index means a higher priority. Example: current at 2 and new at 0
                // switches to the new device, while new at 3 keeps the current one. Equal
                // positions also switch.
                var currentPosition = _fallbackListManager.GetDevicePosition(role, currentId);
                if (_fallbackListManager.GetDevicePosition(role, deviceId) <= currentPosition)
                {
                    SetRedirection(role, deviceId);
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $"Cannot set {role} redirection to device with id: {deviceId}");
            }
        }

        private void OnDeviceConnection(string deviceId)
        {
            // Unknown devices are logged and ignored. A render device is offered to every render
            // role, and anything else only to ChatCapture.
            var device = _fallbackDeviceHelper.GetAudioDevice(deviceId);
            if (device == null)
            {
                _logger.Warning("Cannot handle device connection of " + deviceId);
                return;
            }

            LogFallbackDevice("device connected", deviceId);

            if (device.DataFlow == DeviceDataFlow.Render)
            {
                foreach (var role in _roles.Where(r => r != DeviceRole.ChatCapture))
                {
                    FallbackOnDevice(role, deviceId);
                }
            }
            else
            {
                FallbackOnDevice(DeviceRole.ChatCapture, deviceId);
            }
        }

        private void SetRedirection(DeviceRole role, string deviceId)
        {
            // Only acts when the target really changes. An empty id clears the target and is not
            // stored as the last selection.
            if (deviceId != _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role))
            {
                _fallbackDeviceHelper.SetRedirectionDeviceId(role, deviceId);
                LogFallbackDevice($"'{role}' target set", deviceId, role);

                if (!string.IsNullOrEmpty(deviceId))
                {
                    this.SetLastSelectedDevice(role, deviceId);
                }
            }
        }

        private void SetLastSelectedDevice(DeviceRole role, string deviceId)
        {
            // Stores the id together with the hardware id and label from the role's list, which
            // lets GetLastSelectedDevice match it later. Ids missing from the list are stored with
            // empty strings.
            var deviceData = _fallbackListManager.GetFallbackDevices(role)
                .ToList()
                .Find(d => d.Id == deviceId);

            _fallbackSettingRepository.SetLastSelectedDevice(role, deviceId, deviceData?.HwId ?? string.Empty, deviceData?.Label ?? string.Empty);
        }

        private void RestoreOrFallbackRedirections(Predicate<FallbackDeviceData> devicePredicate)
        {
            // The Where is evaluated lazily, so each role's restore attempt runs during the
            // foreach, right before that role's own Fallback. Materialising it first would run all
            // restores before any fallback.
            var roles = _roles.Where(role => !SelectLatestDevice(role, devicePredicate));

            foreach (var role in roles)
            {
                Fallback(role);
            }
        }

        private void OnDeviceDisconnect(string deviceId)
        {
            LogFallbackDevice("device disconnected", deviceId);

            // Lazy as well: each role's current target is read just before deciding whether that
            // role falls back.
            var rolesNeedingFallback = _roles.Where(role => deviceId == _fallbackDeviceHelper.GetCurrentRedirectionDeviceId(role));
            foreach (var role in rolesNeedingFallback)
            {
                Fallback(role);
            }
        }

        /// <summary>
        /// Determines whether a given device's hardware ID (hwId) and all of its
        /// corresponding devices (same role) are excluded from fallback.
        /// </summary>
        /// <param name="role">The device role (e.g. gaming, chat).</param>
        /// <param name="deviceId">The device ID.</param>
        /// <returns><c>true</c>, when the hwId and its instances are excluded</returns>.
        private bool IsDeviceHwIdExcluded(DeviceRole role, string deviceId)
        {
            try
            {
                // True only when the hardware id is excluded and every other same-hardware device
                // in the role is excluded. All over an empty set is true, so a lone device with an
                // excluded hardware id counts. A missing device or any failure gives false.
                var device = _fallbackDeviceHelper.GetAudioDevice(deviceId);

                if (device != null)
                {
                    return _fallbackListManager.IsHwIdExcluded(role, device.HwId) &&
                           _fallbackListManager.GetFallbackDevices(role)
                               .Where(d => d.HwId == device.HwId && d.Id != deviceId)
                               .All(d => d.IsExcluded);
                }
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Cannot get whether the hwId and all of its instances are excluded");
                return false;
            }

            return false;
        }

        private static bool IsActive(FallbackDeviceData deviceData)
        {
            // Predicate used by Initialize and FallbackOnDevice. Only the active flag matters.
            return deviceData.IsActive;
        }

        private bool IsWirelessFallbackCompatible(FallbackDeviceData deviceData)
        {
            // Example: with the trigger active, a wireless-capable active device that is not
            // connected is rejected. With the trigger inactive, any active device passes.
            return IsActive(deviceData)
                && (!IsWirelessTriggerActive || !deviceData.IsSteelseriesWirelessSupported || deviceData.IsSteelseriesWirelessConnected);
        }

        private IEnumerable<ExtendedFallbackDeviceData> GetFallbackDevices(DeviceRole role)
        {
            // Views passed to callers hide wireless filtering until fallback is enabled and the
            // grace period has ended.
            return _fallbackDeviceHelper.GetExtendedFallbackDevices(role, IsEnabled && IsWirelessTriggerActive);
        }

        private List<string> GetSameHwidDevicesIds(DeviceRole role, string deviceId)
        {
            // The device's own id is left out of the result. An id not found in the role's list
            // yields an empty list.
            var fallbackDevices = _fallbackListManager
                .GetFallbackDevices(role)
                .ToList();

            var device = fallbackDevices.Find(d => d.Id == deviceId);

            return device == null
                ? new List<string>()
                : fallbackDevices
                    .FindAll(d => d.HwId == device.HwId && d.Id != device.Id)
                    .Select(d => d.Id)
                    .ToList();
        }

        private void LogFallbackDevices(string context, DeviceRole? role = null)
        {
            // A null role logs every role's list, and a given role logs only that list.
            var roles = _fallbackListManager.FallbackDeviceRoles.Where(r => !role.HasValue || r == role.Value);
            var sb = new StringBuilder($"Fallback: {context}:{Environment.NewLine}");

            foreach (var r in roles)
            {
                var fallbackDevices = _fallbackListManager.GetFallbackDevices(r);
                sb.AppendLine($"'{r}' devices:");
                foreach (var device in fallbackDevices)
                {
                    sb.AppendLine($"\t{ToDeviceLog(device)}");
                }
            }

            _logger.Information(sb.ToString());
        }

        private void LogFallbackDevice(string context, string deviceId, DeviceRole? role = null)
        {
            var roleLog = role.HasValue ? $" ({role})" : string.Empty;
            // With a role and a non-empty id, the full record is looked up in that role's list.
            // Without them, only the id is logged.
            var deviceLog = (!string.IsNullOrEmpty(deviceId) && role != null) ? ToDeviceLog(deviceId, role.Value) : ToDeviceLog(deviceId);
            _logger.Information($"Fallback: {context}{roleLog}{Environment.NewLine}\t{deviceLog}");
        }

        private string ToDeviceLog(string deviceId, DeviceRole role)
        {
            // First throws InvalidOperationException when the id is not in that role's list.
            return ToDeviceLog(_fallbackListManager.GetFallbackDevices(role).First(id => id.Id == deviceId));
        }

        private static string ToDeviceLog(FallbackDeviceData fallbackDeviceData)
        {
            return $"{{ id: '{fallbackDeviceData.Id}'; hwid: '{fallbackDeviceData.HwId}'; active: '{fallbackDeviceData.IsActive}'; included: '{!fallbackDeviceData.IsExcluded}' }}";
        }

        private static string ToDeviceLog(string deviceId)
        {
            // An empty id, such as a cleared target, is logged as {}.
            return string.IsNullOrEmpty(deviceId) ? "{}" : "{ id: '" + deviceId + "' }";
        }

        private void LogFallbackOptions(string context)
        {
            // Shows the raw stored flags, not the gated getters, so a stored wireless flag appears
            // true even while fallback is disabled.
            var options = new Dictionary<string, string>()
            {
                ["is-enabled"] = _fallbackSettingRepository.IsEnabled.ToString(),
                ["is-wireless-trigger-enabled"] = _fallbackSettingRepository.IsWirelessTriggerEnabled.ToString(),
                ["is-wireless-trigger-initializing"] = _isWirelessTriggerInitializing.ToString(),
                ["is-fallback-on-reboot-enabled"] = _fallbackSettingRepository.IsFallbackOnRebootEnabled.ToString(),
            };

            var sb = new StringBuilder("Fallback options: " + context + Environment.NewLine);
            // Each option is written on its own line, with the key left-aligned in a 30-character
            // column.
            _ = sb.AppendJoin(Environment.NewLine, options.Select(x => $"\t{x.Key,-30} : {x.Value}"));
            _logger.Information(sb.ToString());
        }
    }
}
