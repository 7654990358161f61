/*
 * Declares listing audio sessions per device, and reading or changing the default endpoint a given
 * process uses for one DeviceDataFlow.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioDeviceRouting;

public interface IAudioDeviceRoutingService
{
    IEnumerable<DeviceAudioSessions> GetDevicesApplications();

    string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow);

    /// <summary>
    /// targetDeviceId is a string id, the same form GetDefaultAudioEndpoint returns.
    /// </summary>
    void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow, string targetDeviceId);
}
