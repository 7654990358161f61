/*
 * Declares per-role redirection data: the device id and a friendly name, switching APO redirection
 * on or off, and whether redirection is currently running.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Interfaces
{
    public interface IRedirectionInformationService
    {
        string GetRedirectionDeviceId(DeviceRole role);

        void SetRedirectionDeviceId(DeviceRole role, string deviceId);

        string GetDnnRedirectionDeviceFriendlyName(DeviceRole role);

        void SetDnnRedirectionDeviceFriendlyName(DeviceRole role, string friendlyName);

        void SetApoRedirectionState(DeviceRole role, bool isEnabled);

        bool IsRedirectionRunning(DeviceRole role);
    }
}
