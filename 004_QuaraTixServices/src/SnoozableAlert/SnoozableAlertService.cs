/*
 * Decides whether the target device alert appears and which device it names, by combining the
 * remote flag with a provider for the current mode. The remote check runs first, so providers are
 * queried only when the API says the alert may show; snoozing is passed straight to the API
 * wrapper.
 */
using QuaraTix.Models.Modes;
using QuaraTix.Models.SnoozableAlert;
using QuaraTix.Services.Mode;
using QuaraTix.Services.SnoozableAlert.TargetDeviceSnoozableAlertProvider;

namespace QuaraTix.Services.SnoozableAlert;

public class SnoozableAlertService : ISnoozableAlertService
{
    private readonly IGGSnoozableAlertService _ggSnoozableAlertService;

    private readonly IModeService _modeService;

    private readonly IEnumerable<ITargetDeviceSnoozableAlertProvider> _targetDeviceAlertProviders;

    public SnoozableAlertService(
        IGGSnoozableAlertService ggSnoozableAlertService,
        IModeService modeService,
        IEnumerable<ITargetDeviceSnoozableAlertProvider> targetDeviceAlertProviders
    )
    {
        _ggSnoozableAlertService =
            ggSnoozableAlertService ?? throw new ArgumentNullException(nameof(ggSnoozableAlertService));
        _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
        _targetDeviceAlertProviders = targetDeviceAlertProviders ??
                                      throw new ArgumentNullException(nameof(targetDeviceAlertProviders));
    }

    public void SnoozeTargetDeviceAlert()
    {
        _ggSnoozableAlertService.SnoozeTargetDeviceAlert();
    }

    public TargetDeviceSnoozableAlert GetTargetDeviceSnoozableAlert()
    {
        if (!_ggSnoozableAlertService.ShouldShowTargetDeviceAlert)
        {
            return new TargetDeviceSnoozableAlert
            {
                ShouldShow = false
            };
        }

        // First throws InvalidOperationException when no registered provider reports the current
        // ModeId; if several match, the first in enumeration order wins, and ModeId is read again
        // for each provider tested.
        return _targetDeviceAlertProviders
            .First(provider => provider.Mode == _modeService.ModeId)
            .GetTargetDeviceSnoozableAlert();
    }
}
