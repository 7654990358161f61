/*
 * Keeps the engine supplied with fresh device data, this app's actions and its status whenever the
 * engine's HTTP client becomes registered or the system resumes. Register asks for engine client
 * registration and then subscribes to three events. When a sub-app reports ready under the engine
 * client name, registration is requested again, and the resulting HttpClientRegistered event for
 * that name drives OnEngineReady. Unregister removes the same handlers, so calls should be paired:
 * calling Register twice subscribes each handler twice.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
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

        public SubAppReadyService(
                ILogger logger,
                ISubAppsEventsService subAppsEventsService,
                IRegisterHttpClientsService registerHttpClientsService,
                IStatusService statusService,
                IEngineCommunicationService engineCommunicationService,
                IActionNotificationService actionNotificationService,
                IPowerMonitoringService powerMonitoringService)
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

        public void Register()
        {
            // Always request engine to register
            _registerHttpClientsService.RegisterEngineClient();
            _subAppsEventsService.SubAppReady += OnSubAppReadyEventHandler;
            _registerHttpClientsService.HttpClientRegistered += OnHttpClientRegistered;
            _powerMonitoringService.ResumeEvent += OnResumeEvent;
        }
        public void Unregister()
        {
            _subAppsEventsService.SubAppReady -= OnSubAppReadyEventHandler;
            _registerHttpClientsService.HttpClientRegistered -= OnHttpClientRegistered;
            _powerMonitoringService.ResumeEvent -= OnResumeEvent;
        }

        private void OnHttpClientRegistered(object sender, SubAppsEventArgs e)
        {
            // The name is compared case-insensitively against Constants.HttpClients.EngineClient;
            // registrations of any other client are ignored.
            if (e.SubAppName.Equals(Constants.HttpClients.EngineClient, StringComparison.InvariantCultureIgnoreCase))
            {
                _logger.Debug("Engine http client registered: fetching device data and sending our actions + status to engine");
                OnEngineReady();
            }
        }

        private void OnSubAppReadyEventHandler(object sender, SubAppsEventArgs e)
        {
            // A ready engine sub-app triggers a fresh registration rather than the refresh itself;
            // the refresh follows from the registration event.
            if (e.SubAppName.Equals(Constants.HttpClients.EngineClient, StringComparison.InvariantCultureIgnoreCase))
            {
                _registerHttpClientsService.RegisterEngineClient();
            }
        }

        private void OnEngineReady()
        {
            // The cache is updated first, then actions and finally the status are sent. Exceptions
            // from these calls are not caught here and reach the event source.
            _engineCommunicationService.UpdateCache();
            _engineCommunicationService.SendActionsToEngine(_actionNotificationService.GetSubAppActions());
            _statusService.SendStatus();
        }

        private void OnResumeEvent(object sender, EventArgs e)
        {
            // Resume runs the same sequence directly, without requesting a new registration.
            _logger.Debug("OnResume: fetching engine device data and sending our actions + status to engine");
            OnEngineReady();
        }
    }
}
