/*
 * Chooses which eligible audio device the target device alert should point to in classic mode, by
 * matching eligible devices against the classic redirections currently enabled in the Sonar device
 * service. A device counts as used when any enabled redirection targets its render or capture id.
 * No eligible devices or no enabled redirections means no alert; otherwise the result depends on
 * how many eligible devices are used.
 */
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SnoozableAlert;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices;
using QuaraTix.Services.SteelseriesDevice;
using DeviceDataFlow = QuaraTix.Models.AudioSettings.DeviceDataFlow;
using DeviceRole = QuaraTix.Models.AudioSettings.DeviceRole;

namespace QuaraTix.Services.SnoozableAlert.TargetDeviceSnoozableAlertProvider;

public class ClassicTargetDeviceSnoozableAlertProvider : ITargetDeviceSnoozableAlertProvider
{
    private readonly ISteelseriesDeviceService _steelSeriesDeviceService;

    private readonly IClassicRedirectionService _classicRedirectionService;

    private readonly ISonarDeviceService _sonarDeviceService;

    public ModeId Mode
    {
        get => ModeId.Classic;
    }

    public ClassicTargetDeviceSnoozableAlertProvider(
        ISteelseriesDeviceService steelSeriesDeviceService,
        IClassicRedirectionService classicRedirectionService,
        ISonarDeviceService sonarDeviceService
    )
    {
        _steelSeriesDeviceService = steelSeriesDeviceService ??
                                    throw new ArgumentNullException(nameof(steelSeriesDeviceService));
        _classicRedirectionService = classicRedirectionService ??
                                     throw new ArgumentNullException(nameof(classicRedirectionService));
        _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
    }

    public TargetDeviceSnoozableAlert GetTargetDeviceSnoozableAlert()
    {
        var eligibleDevices = _steelSeriesDeviceService.GetEligibleDevices().ToList();
        if (eligibleDevices.Count == 0)
        {
            return new TargetDeviceSnoozableAlert
            {
                ShouldShow = false
            };
        }

        // Only enabled redirections take part, so a redirection to an eligible device whose Sonar
        // endpoint is off does not count as use.
        var redirections = _classicRedirectionService.ClassicRedirections
            .Where(r => IsClassicRedirectionEnabled(r.Id))
            .ToList();
        if (redirections.Count == 0)
        {
            return new TargetDeviceSnoozableAlert
            {
                ShouldShow = false
            };
        }

        var usedEligibleDevices = GetUsedEligibleDevices(eligibleDevices, redirections);

        // With none used, the alert suggests the first eligible device. With exactly one used, it
        // shows only if some enabled redirection targets another device: Game on device A and
        // Media elsewhere gives ShouldShow true with A, while everything on A gives false. With
        // two or more used, it always shows and names the most used one.
        return usedEligibleDevices.Count switch
        {
            0 => new TargetDeviceSnoozableAlert
            {
                ShouldShow = true,
                Device = eligibleDevices[0]
            },
            1 => new TargetDeviceSnoozableAlert
            {
                ShouldShow = IsDevicePartiallyUsed(usedEligibleDevices[0], redirections),
                Device = usedEligibleDevices[0]
            },
            _ => new TargetDeviceSnoozableAlert
            {
                ShouldShow = true,
                Device = GetMostUsedEligibleDevice(usedEligibleDevices, redirections)
            }
        };
    }

    private bool IsClassicRedirectionEnabled(RedirectionId redirectionId)
    {
        // Chat is enabled only when both the render and the capture endpoints of the ChatCapture
        // role are on; every other redirection checks just the render endpoint of the role that
        // ToRole maps it to.
        if (redirectionId == RedirectionId.Chat)
        {
            return _sonarDeviceService.IsEnabled(DeviceRole.ChatCapture, DeviceDataFlow.Render) &&
                   _sonarDeviceService.IsEnabled(DeviceRole.ChatCapture, DeviceDataFlow.Capture);
        }

        return _sonarDeviceService.IsEnabled(redirectionId.ToRole(), DeviceDataFlow.Render);
    }

    private static List<SteelSeriesAudioDevice> GetUsedEligibleDevices(
        List<SteelSeriesAudioDevice> eligibleDevices,
        List<ClassicRedirection> redirections
    )
    {
        // FindAll keeps the eligible list order, which decides ties later in
        // GetMostUsedEligibleDevice.
        return eligibleDevices.FindAll(d =>
            redirections.Any(r => r.DeviceId == d.RenderId) || redirections.Any(r => r.DeviceId == d.CaptureId));
    }

    private static bool IsDevicePartiallyUsed(SteelSeriesAudioDevice device, List<ClassicRedirection> redirections)
    {
        // True when at least one enabled redirection targets neither id of the device; when every
        // redirection is on it, the alert stays hidden.
        return !redirections.All(r => r.DeviceId == device.RenderId || r.DeviceId == device.CaptureId);
    }

    private static SteelSeriesAudioDevice GetMostUsedEligibleDevice(
        List<SteelSeriesAudioDevice> usedEligibleDevices,
        List<ClassicRedirection> redirections
    )
    {
        // Each redirection is counted once even if it matches both ids. Example: Game and Chat on
        // A and Media on B give A 2 and B 1, so A; on a tie MaxBy returns the earlier device in
        // list order.
        return usedEligibleDevices.MaxBy(d =>
            redirections.Count(r => r.DeviceId == d.RenderId || r.DeviceId == d.CaptureId));
    }
}
