/*
 * Builds the app status snapshot and sends it over the GG web socket when the remote side asks for
 * a refresh, a VAD status update arrives, the mode changes or onboarding finishes. The refresh
 * handler is registered in the constructor and stays in place for the object's lifetime. The local
 * event subscriptions exist only between StartEventMonitoring and StopEventMonitoring. Each status
 * combines the enabled flag, onboarding state, mode id, endpoint configuration and VAD statuses,
 * and send failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Status;
using QuaraTix.Services.Interfaces;
using QuaraTix.Models.Socket;

namespace QuaraTix.Services.Services
{
    public class StatusService : IStatusService
    {
        private const string EventSonarStatus = "EVENT_SONAR_STATUS";
        private const string EventRefreshSonarStatus = "EVENT_REFRESH_SONAR_STATUS";

        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;
        private readonly IModeService _modeService;
        private readonly IOnboardingService _onboardingService;
        private readonly IVADService _vadService;
        private readonly IVadStatusService _vadStatusService;
        /// <summary>
        /// A fresh id for each instance, under which the refresh handler is registered.
        /// </summary>
        private readonly string _refreshSonarStatusEventId = Guid.NewGuid().ToString();
        /// <summary>
        /// Makes start and stop idempotent: starting twice subscribes once, and stopping when not
        /// started does nothing.
        /// </summary>
        private bool _monitoringStarted;

        /// <summary>
        /// Read each time a status is built; changing it does not by itself send a status.
        /// </summary>
        public bool IsEnabled { get; set; }

        public StatusService(IGGWebSocketService ggWebSocketService, ILogger logger, IModeService modeService,
                             IOnboardingService onboardingService, IVADService vadService, IVadStatusService vadStatusService)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _onboardingService = onboardingService ?? throw new ArgumentNullException(nameof(onboardingService));
            _vadService = vadService ?? throw new ArgumentNullException(nameof(vadService));
            _vadStatusService = vadStatusService ?? throw new ArgumentNullException(nameof(vadStatusService));

            _ggWebSocketService.RegisterEvent(EventRefreshSonarStatus, _refreshSonarStatusEventId,
                                              OnGgWebSocketRefreshSonarStatusHandler);
        }

        public void StartEventMonitoring()
        {
            using var timeAnalysisLog = _logger.TimeAnalysis();
            if (_monitoringStarted)
            {
                return;
            }

            _vadStatusService.VadStatusUpdated += OnVadStatusUpdated;
            _modeService.ModeChanged += OnDependencyChanged;
            _onboardingService.OnboardingFinished += OnDependencyChanged;
            _monitoringStarted = true;
        }

        public void StopEventMonitoring()
        {
            using var timeAnalysisLog = _logger.TimeAnalysis();
            if (!_monitoringStarted)
            {
                return;
            }

            _vadStatusService.VadStatusUpdated -= OnVadStatusUpdated;
            _modeService.ModeChanged -= OnDependencyChanged;
            _onboardingService.OnboardingFinished -= OnDependencyChanged;
            _monitoringStarted = false;
        }

        private void OnVadStatusUpdated(object sender, IEnumerable<VadStatus> e)
        {
            // Uses the VAD statuses carried by the event instead of querying _vadStatusService
            // again, while the other fields are read fresh.
            SendStatus(new AppStatus(
                           IsEnabled,
                           _onboardingService.IsOnboardingFinished(),
                           _modeService.ModeId,
                           _vadService.AreEndpointsConfigured(),
                           e));
        }

        private void OnDependencyChanged(object sender, EventArgs e)
        {
            SendStatus();
        }

        public AppStatus GetStatus()
        {
            // ToList materializes the VAD statuses at call time, so the snapshot does not depend
            // on a later enumeration.
            return new AppStatus
            (
                IsEnabled,
                _onboardingService.IsOnboardingFinished(),
                _modeService.ModeId,
                _vadService.AreEndpointsConfigured(),
                _vadStatusService.GetVadStatus().ToList()
            );
        }

        public void SendStatus()
        {
            using var timeAnalysisLog = _logger.TimeAnalysis();
            SendStatus(GetStatus());
        }

        private void SendStatus(AppStatus status)
        {
            // Send failures are logged and swallowed, so event handlers and callers of SendStatus
            // never see them.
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

        /// <summary>
        /// The refresh payload is ignored; every refresh request sends a freshly built status.
        /// </summary>
        private void OnGgWebSocketRefreshSonarStatusHandler(object data)
        {
            SendStatus();
        }
    }
}
