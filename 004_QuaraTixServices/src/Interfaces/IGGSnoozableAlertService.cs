/*
 * Declares a flag telling whether the target device alert should show, and a call that snoozes it.
 */
namespace QuaraTix.Services.Interfaces;

public interface IGGSnoozableAlertService
{
    bool ShouldShowTargetDeviceAlert { get; }

    void SnoozeTargetDeviceAlert();
}
