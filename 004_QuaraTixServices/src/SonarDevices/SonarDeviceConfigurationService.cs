/*
 * Runs two start-up steps over four injected services, which the constructor requires to be
 * non-null: Configure sets up classic devices and then starts redirection, and
 * StartEventsMonitoring registers the volume service and then starts usage monitoring. The class
 * keeps no state of its own beyond these references.
 */
using QuaraTix.Services.Redirections;
using System;

namespace QuaraTix.Services.SonarDevices
{
    public class SonarDeviceConfigurationService : ISonarDeviceConfigurationService
    {
        private readonly ISonarDeviceVolumeService _sonarDevicevolumeService;
        private readonly ISonarDeviceUsageMonitoringService _sonarDeviceUsageMonitoringService;
        private readonly IRedirectionService _redirectionService;
        private readonly ISonarDeviceService _sonarDeviceService;

        public SonarDeviceConfigurationService(ISonarDeviceVolumeService volumeService, ISonarDeviceUsageMonitoringService sonarDeviceUsageMonitoringService, IRedirectionService redirectionService, ISonarDeviceService sonarDeviceService)
        {
            _sonarDevicevolumeService = volumeService ?? throw new ArgumentNullException(nameof(volumeService));
            _sonarDeviceUsageMonitoringService = sonarDeviceUsageMonitoringService ?? throw new ArgumentNullException(nameof(sonarDeviceUsageMonitoringService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
        }

        public void Configure()
        {
            // Classic devices are set up before redirection starts. Nothing here catches
            // exceptions, so a failure in setup leaves redirection unstarted.
            _sonarDeviceService.SetupClassicDevices();

            _redirectionService.Start();
        }

        public void StartEventsMonitoring()
        {
            // Volume registration comes first. If it throws, usage monitoring is not started.
            _sonarDevicevolumeService.Register();
            _sonarDeviceUsageMonitoringService.Start();
        }
    }
}
