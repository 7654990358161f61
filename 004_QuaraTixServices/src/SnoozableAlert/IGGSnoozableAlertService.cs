namespace QuaraTix.Services.SnoozableAlert;

/// <summary>
/// A service for GG snoozable alerts.
/// </summary>
public interface IGGSnoozableAlertService
{
    /// <summary>
    /// Checks if a valid device snoozable alert should be displayed.
    /// </summary>
    /// <returns>True if the valid device snoozable alert should be displayed.</returns>
    bool ShouldShowTargetDeviceAlert { get; }

    /// <summary>
    /// Snooze the valid device alert.
    /// </summary>
    void SnoozeTargetDeviceAlert();
}
