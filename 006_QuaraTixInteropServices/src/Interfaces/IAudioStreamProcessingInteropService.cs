using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Interop.Services.Interfaces;

/// <summary>
/// The audio engine's stream redirection library: each redirection copies the audio of an input
/// device to an output device and an optional copy output, with gain and mute on each output.
/// </summary>
public interface IAudioStreamProcessingInteropService
{
    /// <summary>
    /// Raised when a started redirection fails to build.
    /// </summary>
    event EventHandler<RoutingErrorEventArgs> RoutingErrorEvent;

    bool GetStreamEffectState(RedirectionId id);

    void SetStreamEffectState(RedirectionId id, bool applyEffect);

    string GetInputDevice(RedirectionId id);

    void SetInputDevice(RedirectionId id, string deviceId);

    string GetOutputDevice(RedirectionId id);

    void SetOutputDevice(RedirectionId id, string deviceId);

    float GetOutputLinearGain(RedirectionId id);

    void SetOutputLinearGain(RedirectionId id, float gain);

    bool GetOutputMute(RedirectionId id);

    void SetOutputMute(RedirectionId id, bool mute);

    string GetCopyOutputDevice(RedirectionId id);

    void SetCopyOutputDevice(RedirectionId id, string deviceId);

    float GetCopyOutputLinearGain(RedirectionId id);

    void SetCopyOutputLinearGain(RedirectionId id, float gain);

    bool GetCopyOutputMute(RedirectionId id);

    void SetCopyOutputMute(RedirectionId id, bool mute);

    /// <summary>
    /// The keep-alive device that the redirection keeps open.
    /// </summary>
    string GetMonitoredDevice(RedirectionId id);

    void SetMonitoredDevice(RedirectionId id, string deviceId);

    void Start(RedirectionId id);

    void Stop(RedirectionId id);

    bool IsRunning(RedirectionId id);
}
