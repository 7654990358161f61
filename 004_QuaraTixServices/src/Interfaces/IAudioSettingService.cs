/*
 * Declares getting and setting, for each device role, the redirection device id and its friendly
 * name.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Interfaces
{
    public interface IAudioSettingService
    {
        void SetRedirectionDevice(DeviceRole role, string deviceId);

        string GetRedirectionDevice(DeviceRole role);

        void SetRedirectionDeviceFriendlyName(DeviceRole role, string deviceId);

        string GetRedirectionDeviceFriendlyName(DeviceRole role);
    }
}
