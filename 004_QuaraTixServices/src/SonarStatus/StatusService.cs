/*
 * Builds an application status from the enabled flag, onboarding completion, the current mode,
 * endpoint configuration and the per-device status list. It sends the status through the web
 * socket service under one fixed event name. While monitoring is on, a device-status update
 * resends using the list carried by that event. A mode change or finished onboarding rebuilds the
 * whole status before sending. Start and stop are guarded by a flag, so handlers are attached at
 * most once.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Status;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Onboarding;
using QuaraTix.Services.SonarDevices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.SonarStatus
{
    public class StatusService : IStatusService
    {
        /// <summary>
        /// Event name used for every status send.
        /// </summary>
        private const string EventSonarStatus = "EVENT_SONAR_STATUS";

        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;
        private readonly IModeService _modeService;
        private readonly IOnboardingService _onboardingService;
        private readonly ISonarDeviceService _sonarDeviceService;
        private readonly IVadStatusService _vadStatusService;

        /// <summary>
        /// Set on start and cleared on stop. It keeps subscribe and unsubscribe paired.
        /// </summary>
        private bool _monitoringStarted;
        /// <summary>
        /// Set from outside and copied into each status as it is built. Changing it does not send
        /// anything by itself.
        /// </summary>
        public bool IsEnabled { get; set; }

        public StatusService(IGGWebSocketService ggWebSocketService, ILogger logger, IModeService modeService, IOnboardingService onboardingService, ISonarDeviceService sonarDeviceService, IVadStatusService vadStatusService)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _onboardingService = onboardingService ?? throw new ArgumentNullException(nameof(onboardingService));
            _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
            _vadStatusService = vadStatusService ?? throw new ArgumentNullException(nameof(vadStatusService));
        }

        public void StartEventMonitoring()
        {
            // The using declaration disposes the timing scope when the method returns.
            using var analysis = _logger.TimeAnalysis();

            // Without this flag, a second start would subscribe the handlers again and each change
            // would send the status twice.
            if (!_monitoringStarted)
            {
                _vadStatusService.VadStatusUpdated += OnVadStatusUpdated;
                _modeService.ModeChanged += OnDependencyChanged;
                _onboardingService.OnboardingFinished += OnDependencyChanged;

                _monitoringStarted = true;
            }
        }

        public void StopEventMonitoring()
        {
            using var analysis = _logger.TimeAnalysis();

            if (_monitoringStarted)
            {
                _vadStatusService.VadStatusUpdated -= OnVadStatusUpdated;
                _modeService.ModeChanged -= OnDependencyChanged;
                _onboardingService.OnboardingFinished -= OnDependencyChanged;

                _monitoringStarted = false;
            }
        }

        private void OnVadStatusUpdated(object? sender, IEnumerable<VadStatus> e)
        {
            // Uses the list carried by the event rather than querying the device status service
            // again. Every other field is read fresh.
            AppStatus status = new(
                IsEnabled,
                _onboardingService.IsOnboardingFinished(),
                _modeService.ModeId,
                _sonarDeviceService.AreEndpointsConfigured(),
                e
                );

            SendStatus(status);
        }

        private void OnDependencyChanged(object? sender, EventArgs e)
        {
            // Mode and onboarding events carry no status data, so GetStatus rebuilds the whole
            // record.
            SendStatus();
        }

        public AppStatus GetStatus()
        {
            // Every field is read at call time. ToList gives the record its own list of device
            // statuses.
            AppStatus status = new(
                IsEnabled,
            _onboardingService.IsOnboardingFinished(),
            _modeService.ModeId,
            _sonarDeviceService.AreEndpointsConfigured(),
            _vadStatusService.GetVadStatus().ToList()
            );

            return status;
        }

        public void SendStatus()
        {
            using var analysis = _logger.TimeAnalysis();

            SendStatus(GetStatus());
        }

        private void SendStatus(AppStatus status)
        {
            // Send errors are logged and swallowed, so event handlers and callers never see them.
            try
            {
                _ggWebSocketService.SendEvent(EventSonarStatus, status);
                _logger.Debug("Sonar status sent");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send App status event");
            }
        }
    }
}
