/*
 * One stream redirection. It tries to set its device id or its per-role enabled state and returns
 * bool success, builds its StreamRedirection model, applies stream mode and sends analytics. It
 * also reads and sets volume and mute per role, and exposes ForceEnabled as read-only.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.StreamRedirections;

public interface IStreamRedirection
{
    StreamRedirectionId Id { get; }
    bool ForceEnabled { get; }
    bool TrySetDeviceId(string deviceId);
    string GetDeviceId();
    QuaraTix.Models.Redirection.StreamRedirection GetStreamRedirectionModel();
    void ApplyStreamModeRedirection();
    void SetTargetDeviceId(string deviceId);
    void SendDeviceIdAnalytics();
    void SendIsEnabledChangedAnalytics(DeviceRole role, bool isEnabled);
    bool TrySetEnabled(DeviceRole role, bool isEnabled);
    float GetVolume(DeviceRole role);
    void SetVolume(DeviceRole role, float volume);
    bool GetMute(DeviceRole role);
    void SetMute(DeviceRole role, bool mute);
}
