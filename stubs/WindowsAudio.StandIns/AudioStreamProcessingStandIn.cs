// Stand-in for the audio engine's stream redirection library, which this machine lacks: each
// redirection's devices, gains, mutes, effect state and running state are kept in memory per
// RedirectionId. No audio is moved, so no redirection fails to build and RoutingErrorEvent is never
// raised.
using System.Collections.Concurrent;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;

namespace WindowsAudio.StandIns;

public class AudioStreamProcessingStandIn : IAudioStreamProcessingInteropService
{
    private readonly ConcurrentDictionary<RedirectionId, Redirection> _redirections = new();

    public event EventHandler<RoutingErrorEventArgs> RoutingErrorEvent { add { } remove { } }

    public bool GetStreamEffectState(RedirectionId id) => Get(id).ApplyEffect;

    public void SetStreamEffectState(RedirectionId id, bool applyEffect) => Get(id).ApplyEffect = applyEffect;

    public string GetInputDevice(RedirectionId id) => Get(id).InputDevice;

    public void SetInputDevice(RedirectionId id, string deviceId) => Get(id).InputDevice = deviceId ?? string.Empty;

    public string GetOutputDevice(RedirectionId id) => Get(id).OutputDevice;

    public void SetOutputDevice(RedirectionId id, string deviceId) => Get(id).OutputDevice = deviceId ?? string.Empty;

    public float GetOutputLinearGain(RedirectionId id) => Get(id).OutputLinearGain;

    public void SetOutputLinearGain(RedirectionId id, float gain) => Get(id).OutputLinearGain = gain;

    public bool GetOutputMute(RedirectionId id) => Get(id).OutputMute;

    public void SetOutputMute(RedirectionId id, bool mute) => Get(id).OutputMute = mute;

    public string GetCopyOutputDevice(RedirectionId id) => Get(id).CopyOutputDevice;

    public void SetCopyOutputDevice(RedirectionId id, string deviceId) => Get(id).CopyOutputDevice = deviceId ?? string.Empty;

    public float GetCopyOutputLinearGain(RedirectionId id) => Get(id).CopyOutputLinearGain;

    public void SetCopyOutputLinearGain(RedirectionId id, float gain) => Get(id).CopyOutputLinearGain = gain;

    public bool GetCopyOutputMute(RedirectionId id) => Get(id).CopyOutputMute;

    public void SetCopyOutputMute(RedirectionId id, bool mute) => Get(id).CopyOutputMute = mute;

    public string GetMonitoredDevice(RedirectionId id) => Get(id).MonitoredDevice;

    public void SetMonitoredDevice(RedirectionId id, string deviceId) => Get(id).MonitoredDevice = deviceId ?? string.Empty;

    public void Start(RedirectionId id) => Get(id).IsRunning = true;

    public void Stop(RedirectionId id) => Get(id).IsRunning = false;

    public bool IsRunning(RedirectionId id) => Get(id).IsRunning;

    private Redirection Get(RedirectionId id) => _redirections.GetOrAdd(id, _ => new Redirection());

    private sealed class Redirection
    {
        public bool ApplyEffect { get; set; }
        public string InputDevice { get; set; } = string.Empty;
        public string OutputDevice { get; set; } = string.Empty;
        public float OutputLinearGain { get; set; } = 1f;
        public bool OutputMute { get; set; }
        public string CopyOutputDevice { get; set; } = string.Empty;
        public float CopyOutputLinearGain { get; set; } = 1f;
        public bool CopyOutputMute { get; set; }
        public string MonitoredDevice { get; set; } = string.Empty;
        public volatile bool IsRunning;
    }
}
