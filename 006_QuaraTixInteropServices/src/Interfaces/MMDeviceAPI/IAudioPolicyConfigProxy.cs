/*
 * Mirrors, as a plain managed interface, the two endpoint methods of the COM variant interfaces.
 * The setter takes the device ID as a raw IntPtr, while the getter returns a managed string.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IAudioPolicyConfigProxy
    {
        void SetPersistedDefaultAudioEndpoint(
            uint processId,
            DeviceDataFlow flow,                // eRender or eCapture
            DeviceDefaultRoles role,     // eConsole, eMultimedia, or eCommunications
            IntPtr deviceId
        );

        void GetPersistedDefaultAudioEndpoint(
            uint processId,
            DeviceDataFlow flow,
            DeviceDefaultRoles role,
            out string deviceId
        );
    }
}
