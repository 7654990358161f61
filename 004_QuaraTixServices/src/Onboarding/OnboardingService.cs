/*
 * Tracks onboarding completion and switches on device configuration once it is finished.
 * Initialize configures devices and starts event monitoring only when onboarding is already
 * recorded as finished. FinishOnboarding records completion, performs the same configuration, sets
 * up the chosen devices, reports analytics, and raises OnboardingFinished. ConfigureRedirections
 * refuses to run before completion. Every completion check reads through the repository, which
 * queries storage each time.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.Onboarding.Repository;
using QuaraTix.Services.SonarDevices;

namespace QuaraTix.Services.Onboarding
{
    public class OnboardingService : IOnboardingService
    {
        private readonly IOnboardingRepository _onboardingRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IFallbackService _fallbackService;
        private readonly ISonarDeviceConfigurationService _sonarDeviceConfigurationService;
        private readonly ILogger _logger;

        public event EventHandler OnboardingFinished;

        public OnboardingService(IOnboardingRepository onboardingRepository,
            IAnalyticsService analyticsService,
            IFallbackService fallbackService,
            ISonarDeviceConfigurationService sonarDeviceConfigurationService,
            ILogger logger)
        {
            _onboardingRepository = onboardingRepository ?? throw new ArgumentNullException(nameof(onboardingRepository));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
            _sonarDeviceConfigurationService = sonarDeviceConfigurationService ?? throw new ArgumentNullException(nameof(sonarDeviceConfigurationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Initialize()
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            // Before onboarding is finished, nothing is configured at startup. FinishOnboarding
            // takes over that work later.
            if (!IsOnboardingFinished()) return;
            _sonarDeviceConfigurationService.Configure();
            _sonarDeviceConfigurationService.StartEventsMonitoring();
        }
        
        /// <summary>
        /// Virtual so derived types can override the check. Each call reads storage through the
        /// repository.
        /// </summary>
        public virtual bool IsOnboardingFinished()
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            return _onboardingRepository.IsOnboardingFinished;
        }
        
        public void FinishOnboarding(IDictionary<DeviceRole, string> devices)
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            // The flag is stored first, so any later failure in the following steps still leaves
            // onboarding marked as finished.
            _onboardingRepository.IsOnboardingFinished = true;
            _sonarDeviceConfigurationService.Configure();
            _sonarDeviceConfigurationService.StartEventsMonitoring();
            // The chosen devices are applied only after configuration and monitoring have started.
            _fallbackService.SetupOnboardingDevices(devices);
            _analyticsService.Track(AnalyticsEvent.CreateOnboardingCompleteEvent());
            
            // Copying the delegate to a local means a subscriber removed between the check and the
            // call cannot cause a null invocation.
            var handler = OnboardingFinished;
            handler?.Invoke(this, EventArgs.Empty);
        }
        
        public void ConfigureRedirections()
        {
            if (!IsOnboardingFinished())
            {
                // Redirections depend on the configuration that finishing onboarding performs.
                throw new InvalidOperationException("Cannot configure redirection while onboarding is not finished");
            }
            _sonarDeviceConfigurationService.Configure();
        }
    }
}
