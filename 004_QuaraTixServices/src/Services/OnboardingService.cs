/*
 * Redirection setup is gated on an onboarding-finished flag kept by the repository. At startup,
 * Initialize starts the services only if that flag is already set. Otherwise FinishOnboarding sets
 * the flag, starts the services, hands the chosen devices to the fallback service, tracks a
 * completion event and raises OnboardingFinished. Starting the services sets up classic VADs,
 * starts redirection, registers volume handling and starts usage monitoring, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Onboarding;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Onboarding;

namespace QuaraTix.Services.Services
{
  public class OnboardingService : IOnboardingService
  {
    private readonly IOnboardingRepository _onboardingRepository;
    private readonly IAnalyticsService _analyticsService;
    private readonly IFallbackService _fallbackService;
    private readonly IRedirectionService _redirectionService;
    private readonly IVadVolumeService _volumeService;
    private readonly IVADService _vadService;
    private readonly IVadUsageMonitoringService _vadUsageMonitoringService;
    private readonly ISteelSeriesRedirectionService _steelseriesRedirectionService;
    private readonly ILogger _logger;

    public event EventHandler OnboardingFinished;

    public OnboardingService(
      IOnboardingRepository onboardingRepository,
      IAnalyticsService analyticsService, 
      IFallbackService fallbackService,
      IRedirectionService redirectionService,
      IVADService vadService,
      IVadVolumeService volumeService,
      IVadUsageMonitoringService vadUsageMonitoringService,
      ILogger logger,
      ISteelSeriesRedirectionService steelseriesRedirectionService
    ) {
      _onboardingRepository = onboardingRepository ?? throw new ArgumentNullException(nameof(onboardingRepository));
      _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
      _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
      _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
      _volumeService = volumeService ?? throw new ArgumentNullException(nameof(volumeService));
      _vadService = vadService ?? throw new ArgumentNullException(nameof(vadService));
      _vadUsageMonitoringService = vadUsageMonitoringService ?? throw new ArgumentNullException(nameof(vadUsageMonitoringService));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _steelseriesRedirectionService = steelseriesRedirectionService ?? throw new ArgumentNullException(nameof(steelseriesRedirectionService));
    }

    public void Initialize()
    {
      using (_logger.TimeAnalysis())
      {
        if (IsOnboardingFinished())
          InitializeServices();
      }
    }

    /// <summary>
    /// With a name, this returns the first preferred device with exactly that name, or null, and
    /// does no role ranking. With an empty or null name it ranks by completeness: a device with
    /// both render and capture IDs, then one with only a render ID, then one with only a capture
    /// ID. It returns null if none has either. Example: [A(render only), B(render and capture)]
    /// returns B.
    /// </summary>
    public SteelSeriesAudioDevice GetPreferredSteelSeriesDevice(string deviceName = "")
    {
      if (!string.IsNullOrEmpty(deviceName)) {
        return _steelseriesRedirectionService.GetPreferredDevices().FirstOrDefault(device => device.Name == deviceName);
      }
      // The list is fetched once so that all three fallbacks search the same snapshot.
      var devices = _steelseriesRedirectionService.GetPreferredDevices();
      return devices.FirstOrDefault(d => d.RenderId != null && d.CaptureId != null)
        ?? devices.FirstOrDefault(d => d.RenderId != null)
        ?? devices.FirstOrDefault(d => d.CaptureId != null);
    }

    public virtual bool IsOnboardingFinished()
    {
      using (_logger.TimeAnalysis())
        return _onboardingRepository.IsOnboardingFinished;
    }

    public void FinishOnboarding(IDictionary<DeviceRole, string> devices)
    {
      using (_logger.TimeAnalysis())
      {
        // The flag must be set before InitializeServices, because ConfigureRedirections throws
        // while it is unset. Handlers of OnboardingFinished run only after the devices are set up
        // and the event is tracked.
        _onboardingRepository.IsOnboardingFinished = true;
        InitializeServices();
        _fallbackService.SetupOnboardingDevices(devices);
        _analyticsService.Track(AnalyticsEvent.CreateOnboardingCompleteEvent());
        OnboardingFinished?.Invoke(this, EventArgs.Empty);
      }
    }

    public void ConfigureRedirections()
    {
      if (!IsOnboardingFinished())
        throw new InvalidOperationException("Cannot configure redirection while onboarding is not finished");

      _vadService.SetupClassicVads();
      _redirectionService.Start();
    }

    /// <summary>
    /// Both Initialize and FinishOnboarding call this. If ConfigureRedirections throws, volume
    /// registration and usage monitoring never start.
    /// </summary>
    private void InitializeServices()
    {
      ConfigureRedirections();
      _volumeService.Register();
      _vadUsageMonitoringService.Start();
    }
  }
}
