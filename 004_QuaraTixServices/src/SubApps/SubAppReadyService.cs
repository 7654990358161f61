/*
 * Keeps the engine supplied with this process's data whenever the engine becomes reachable.
 * Register requests the engine HTTP client and attaches three handlers. A sub-app-ready notice
 * naming the engine client triggers a fresh client registration. A client-registered notice naming
 * the engine client triggers the engine sync, and a power resume triggers the same sync. The sync
 * refreshes the engine cache, pushes the sub-app actions, then sends status, and Unregister
 * detaches the handlers.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Services.ActionNotification;
using QuaraTix.Services.Engine;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.PowerMonitoring;
using QuaraTix.Services.SonarStatus;
using System;
using QuaraTix.Services.Constants;

namespace QuaraTix.Services.SubApps
{
    public class SubAppReadyService : ISubAppReadyService
    {
        private readonly ILogger _logger;
        private readonly ISubAppsEventsService _subAppsEventsService;
        private readonly IRegisterHttpClientsService _registerHttpClientsService;
        private readonly IStatusService _statusService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IActionNotificationService _actionNotificationService;
        private readonly IPowerMonitoringService _powerMonitoringService;

        public SubAppReadyService(ILogger logger, ISubAppsEventsService subAppsEventsService,
            IRegisterHttpClientsService registerHttpClientsService, IStatusService statusService,
            IEngineCommunicationService engineCommunicationService,
            IActionNotificationService actionNotificationService, IPowerMonitoringService powerMonitoringService)
        {
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(subAppsEventsService);
            ArgumentNullException.ThrowIfNull(registerHttpClientsService);
            ArgumentNullException.ThrowIfNull(statusService);
            ArgumentNullException.ThrowIfNull(engineCommunicationService);
            ArgumentNullException.ThrowIfNull(actionNotificationService);
            ArgumentNullException.ThrowIfNull(powerMonitoringService);

            _logger = logger;
            _subAppsEventsService = subAppsEventsService;
            _registerHttpClientsService = registerHttpClientsService;
            _statusService = statusService;
            _engineCommunicationService = engineCommunicationService;
            _actionNotificationService = actionNotificationService;
            _powerMonitoringService = powerMonitoringService;
        }

        /// <summary>
        /// Requests the engine client once up front, then subscribes; the sync itself runs only
        /// from the handlers, not directly from this call.
        /// </summary>
        public void Register()
        {
            _registerHttpClientsService.RegisterEngineClient();

            _subAppsEventsService.SubAppReady += OnSubAppReadyEventHandler;
            _registerHttpClientsService.HttpClientRegistered += OnHttpClientRegistered;
            _powerMonitoringService.ResumeEvent += OnResumeEvent;
        }

        /// <summary>
        /// Detaches exactly the three handlers Register attached; the engine client registration is
        /// left in place.
        /// </summary>
        public void Unregister()
        {
            _subAppsEventsService.SubAppReady -= OnSubAppReadyEventHandler;
            _registerHttpClientsService.HttpClientRegistered -= OnHttpClientRegistered;
            _powerMonitoringService.ResumeEvent -= OnResumeEvent;
        }

        private void OnHttpClientRegistered(object sender, SubAppsEventArgs e)
        {
            // Names are compared case-insensitively with invariant rules, so the engine client
            // name matches whatever casing the notice carries; registrations of other clients are
            // ignored.
            if (e.SubAppName.Equals(Constants.HttpClients.EngineClient, StringComparison.InvariantCultureIgnoreCase))
            {
                _logger.Debug("Engine http client registered: fetching device data and sending our actions + status to engine");
                OnEngineReady();
            }
        }

        private void OnSubAppReadyEventHandler(object sender, SubAppsEventArgs e)
        {
            // A ready notice does not sync directly; it re-registers the engine client, and the
            // resulting HttpClientRegistered notice for the engine leads to OnEngineReady.
            if (e.SubAppName.Equals(Constants.HttpClients.EngineClient, StringComparison.InvariantCultureIgnoreCase))
            {
                _registerHttpClientsService.RegisterEngineClient();
            }
        }

        /// <summary>
        /// Shared by the client-registered and resume paths; each time, the steps run in this
        /// order: refresh the engine cache, send the actions gathered from the action notification
        /// service, then send status.
        /// </summary>
        private void OnEngineReady()
        {
            _engineCommunicationService.UpdateCache();
            _engineCommunicationService.SendActionsToEngine(_actionNotificationService.GetSubAppActions());
            _statusService.SendStatus();
        }

        private void OnResumeEvent(object sender, EventArgs e)
        {
            _logger.Debug("OnResume: fetching engine device data and sending our actions + status to engine");
            OnEngineReady();
        }
    }
}
