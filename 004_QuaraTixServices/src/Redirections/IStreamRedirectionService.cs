/*
 * Manages stream redirections by StreamRedirectionId: the device id, the enabled state per role,
 * the volume and mute per role, and the stream monitoring switch with its locked flag. The setters
 * for device and enabled state return a StreamRedirection model, so callers can use it without a
 * separate read. Three events report changes to enabled state, device and monitoring state.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections;

public interface IStreamRedirectionService
{
    IEnumerable<StreamRedirection> StreamRedirections { get; }
    string GetDeviceId(StreamRedirectionId id);
    StreamRedirection SetDeviceId(StreamRedirectionId id, string deviceId);
    StreamRedirection SetEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled);
    event EventHandler<StreamRedirectionIsEnabledChangedEventArgs> IsEnabledChanged;
    event EventHandler<StreamRedirectionDeviceChangedEventArgs> StreamDeviceChanged;
    event EventHandler<StreamMonitoringStateChangedEventArgs> StreamMonitoringStateChanged;
    bool IsStreamMonitoringEnabled { get; }
    bool IsStreamMonitoringLocked { get; }
    /// <summary>
    /// Volume and mute are kept per pair of stream id and DeviceRole, so one stream can have
    /// different levels for each role.
    /// </summary>
    void SetVolume(StreamRedirectionId id, DeviceRole role, float volume);
    void SetMute(StreamRedirectionId id, DeviceRole role, bool mute);
    float GetVolume(StreamRedirectionId id, DeviceRole role);
    bool GetMute(StreamRedirectionId id, DeviceRole role);
    void UpdateStreamMonitoring(bool isEnabled);
}
