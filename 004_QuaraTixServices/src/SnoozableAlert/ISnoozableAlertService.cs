using QuaraTix.Models.SnoozableAlert;

namespace QuaraTix.Services.SnoozableAlert;

/// <summary>
/// A service for snoozable alerts.
/// </summary>
public interface ISnoozableAlertService
{
    /// <summary>
    /// Gets a snoozable alert for target devices.
    /// </summary>
    /// <returns>The valid device snoozable alert.</returns>
    TargetDeviceSnoozableAlert GetTargetDeviceSnoozableAlert();

    /// <summary>
    /// Snooze the valid device alert.
    /// </summary>
    void SnoozeTargetDeviceAlert();
}
