/*
 * Reads and writes an enabled flag for each device role.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices
{
    public interface ISonarDeviceSettingRepository
    {
        bool IsEnabled(DeviceRole role);
        /// <summary>
        /// Passing false for enable turns the role off.
        /// </summary>
        void Enable(DeviceRole role, bool enable);
    }
}
