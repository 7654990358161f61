using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices.Repositories;

/// <summary>
/// A repository for sonar devices settings.
/// </summary>
public interface ISonarDeviceSettingRepository
{
    /// <summary>
    /// Check device state.
    /// </summary>
    /// <param name="role">A device role.</param>
    /// <returns>True, if the device is enabled, otherwise false.</returns>
    bool IsEnabled(DeviceRole role);

    /// <summary>
    /// Enables or disables a device.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="enable">True for enable and false for disable.</param>
    void Enable(DeviceRole role, bool enable);
}
