// Stand-in for the system's per-process default endpoints (the audio policy configuration), which
// this machine lacks: the endpoint set for each process and data flow is kept in memory.
using System.Collections.Concurrent;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Models.AudioSettings;

namespace WindowsAudio.StandIns;

public class AudioDeviceRoutingStandIn : IAudioDeviceRoutingInteropService
{
    private readonly ConcurrentDictionary<(uint, DeviceDataFlow), string> _endpoints = new();

    public string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow dataFlow) =>
        _endpoints.TryGetValue((processId, dataFlow), out var deviceId) ? deviceId : string.Empty;

    /// <summary>
    /// An empty device id returns the process to the system default.
    /// </summary>
    public void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow dataFlow, string deviceId)
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            _endpoints.TryRemove((processId, dataFlow), out _);
        }
        else
        {
            _endpoints[(processId, dataFlow)] = deviceId;
        }
    }
}
