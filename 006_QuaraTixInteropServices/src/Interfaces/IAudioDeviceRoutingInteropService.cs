using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Interop.Services.Interfaces;

/// <summary>
/// The default endpoint that the system keeps for one process, apart from the system default.
/// </summary>
public interface IAudioDeviceRoutingInteropService
{
    /// <summary>
    /// Empty when the process follows the system default.
    /// </summary>
    string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow dataFlow);

    void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow dataFlow, string deviceId);
}
