using QuaraTix.Models.Modes;
using QuaraTix.Models.SnoozableAlert;

namespace QuaraTix.Services.SnoozableAlert.TargetDeviceSnoozableAlertProvider;

/// <summary>
/// A provider for snoozable alerts about the target device.
/// </summary>
public interface ITargetDeviceSnoozableAlertProvider
{
    /// <summary>
    /// Gets a snoozable alert for target devices.
    /// </summary>
    /// <returns>The valid device snoozable alert.</returns>
    TargetDeviceSnoozableAlert GetTargetDeviceSnoozableAlert();

    /// <summary>
    /// Gets current provider mode.
    /// </summary>
    ModeId Mode { get; }
}
