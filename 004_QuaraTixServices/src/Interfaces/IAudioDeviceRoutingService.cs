/*
 * Declares listing the audio sessions on each device, and reading or setting a process's default
 * audio endpoint for one data flow, with the process given by id and the target device by id
 * string.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    public interface IAudioDeviceRoutingService
    {
        IEnumerable<DeviceAudioSessions> GetDevicesApplications();
        string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow);
        void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow, string targetDeviceId);
    }
}
