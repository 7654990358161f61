using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.Volumes;
using System;

namespace QuaraTix.Services.SonarDevices;

/// <summary>
/// A service for Sonar volume.
/// </summary>
public interface ISonarDeviceVolumeService
{
    /// <summary>
    /// Register a service to receive events when volume changed.
    /// </summary>
    void Register();

    /// <summary>
    /// Remove a service to receive events when volume changed.
    /// </summary>
    void Unregister();

    /// <summary>
    /// Gets a mode id of the current sonar session.
    /// </summary>
    ModeId ModeId { get; }

    /// <summary>
    /// Gets a steramer volume settings.
    /// </summary>
    /// <returns>The steramer volume settings.</returns>
    VolumeInfo GetStreamerVolumeSettings();

    /// <summary>
    /// Gets a streaming volume.
    /// </summary>
    /// <param name="id">The stream redirection id.</param>
    /// <param name="role">The role of the device.</param>
    /// <returns>A volume value.</returns>
    float GetStreamingVolume(StreamRedirectionId id, DeviceRole role);

    /// <summary>
    /// Gets a the streaming mute value.
    /// </summary>
    /// <param name="id">The stream redirection id.</param>
    /// <param name="role">The role of the device.</param>
    /// <returns>A mute value.</returns>
    bool GetStreamingMute(StreamRedirectionId id, DeviceRole role);

    /// <summary>
    /// Gets a streamer master volume.
    /// </summary>
    /// <param name="id">The id of a stream redirection.</param>
    /// <returns>This volume value.</returns>
    float GetStreamerMasterVolume(StreamRedirectionId id);

    /// <summary>
    /// Gets a streamer master mute.
    /// </summary>
    /// <param name="id">The id of a stream redirection.</param>
    /// <returns>This value of streamer master mute.</returns>
    bool GetStreamerMasterMute(StreamRedirectionId id);

    /// <summary>
    /// Set a volume to streaming.
    /// </summary>
    /// <param name="id">The stream redirection id.</param>
    /// <param name="role">The role of the device.</param>
    /// <param name="volume">The new volume value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>The steramer volume settings.</returns>
    VolumeInfo SetStreamingVolume(StreamRedirectionId id, DeviceRole role, float volume, bool needNotify = true);

    /// <summary>
    /// Sets a mute value to streaming.
    /// </summary>
    /// <param name="id">The stream redirection id.</param>
    /// <param name="role">The role of the device.</param>
    /// <param name="mute">The mute value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>the steramer volume settings.</returns>
    VolumeInfo SetStreamingMute(StreamRedirectionId id, DeviceRole role, bool mute, bool needNotify = true);

    /// <summary>
    /// Sets a streamer master volume.
    /// </summary>
    /// <param name="id">The id of a stream redirection.</param>
    /// <param name="volume">The new volume value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>The steramer volume settings.</returns>
    VolumeInfo SetStreamerMasterVolume(StreamRedirectionId id, float volume, bool needNotify = true);

    /// <summary>
    /// Sets a streamer master mute.
    /// </summary>
    /// <param name="id">The id of a stream redirection.</param>
    /// <param name="mute">The mute value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>The steramer volume settings.</returns>
    VolumeInfo SetStreamerMasterMute(StreamRedirectionId id, bool mute, bool needNotify = true);

    /// <summary>
    /// Gets a classic volume settings
    /// </summary>
    /// <returns>A VolumeInfo object with classic volume settings.</returns>
    VolumeInfo GetClassicVolumeSettings();

    /// <summary>
    /// Gets a volume value of a classic device.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <returns>A volume value.</returns>
    float GetClassicVolume(DeviceRole role);

    /// <summary>
    /// Gets a mute value of a classic device.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <returns>The mute value.</returns>
    bool GetClassicMute(DeviceRole role);

    /// <summary>
    /// Gets a classic master mute value.
    /// </summary>
    /// <returns>A classic master mute value.</returns>
    bool GetClassicMasterMute();

    /// <summary>
    /// Gets a classic master volume.
    /// </summary>
    float ClassicMasterVolume { get; }

    /// <summary>
    /// Sets a classic volume value of a classic device.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="volume">The new volume value.</param>
    /// <returns>The classic volume settings.</returns>
    VolumeInfo SetClassicVolume(DeviceRole role, float volume);

    /// <summary>
    /// Sets a classic mute value to a classic device.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="mute">The mute value.</param>
    /// <param name="needNotify">A flag indicating whether or not to notify about the change in a value.</param>
    /// <returns>The classic volume settings.</returns>
    VolumeInfo SetClassicMute(DeviceRole role, bool mute, bool needNotify = true);

    /// <summary>
    /// Sets a classic master volume.
    /// </summary>
    /// <param name="volume">The new volume value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>The classic volume settings.</returns>
    VolumeInfo SetClassicMasterVolume(float volume, bool needNotify = true);

    /// <summary>
    /// Sets a classic master mute value.
    /// </summary>
    /// <param name="mute">The mute value.</param>
    /// <param name="needNotify">Determines whether you need to notify about the change in a value.</param>
    /// <returns>The classic volume settings.</returns>
    VolumeInfo SetClassicMasterMute(bool mute, bool needNotify = true);

    /// <summary>
    /// Raised for a change to a single role's volume within one stream redirection. The matching
    /// setter takes a needNotify flag, so a change made with that flag false may not reach
    /// subscribers.
    /// </summary>
    event EventHandler<StreamVolumeChangedEventArgs> StreamVolumeChangedEvent;

    /// <summary>
    /// Per-role mute counterpart of StreamVolumeChangedEvent. SetStreamingMute carries its own
    /// needNotify flag, so a mute change can be applied without notifying subscribers.
    /// </summary>
    event EventHandler<StreamMuteChangedEventArgs> StreamMuteChangedEvent;

    /// <summary>
    /// Covers the master volume of one stream redirection, not a single role. Handlers that track
    /// per-role volumes also need StreamVolumeChangedEvent.
    /// </summary>
    event EventHandler<StreamMasterVolumeChangedEventArgs> StreamMasterVolumeChangedEvent;

    /// <summary>
    /// Master mute of one stream redirection, separate from the per-role mute reported by
    /// StreamMuteChangedEvent. Handlers that need both must subscribe to both.
    /// </summary>
    event EventHandler<StreamMasterMuteChangedEventArgs> StreamMasterMuteChangedEvent;

    /// <summary>
    /// Classic-mode counterpart of the per-role mute event. It carries no stream redirection id,
    /// since the classic getters and setters take only a role.
    /// </summary>
    event EventHandler<ClassicMuteChangedEventArgs> ClassicMuteChangedEvent;

    /// <summary>
    /// Classic master mute, separate from the per-role classic mute. It is tied to
    /// SetClassicMasterMute, whose needNotify flag decides whether a change is announced.
    /// </summary>
    event EventHandler<ClassicMasterMuteChangedEventArgs> ClassicMasterMuteChangedEvent;

    /// <summary>
    /// Classic master volume, which is read through ClassicMasterVolume. It follows
    /// SetClassicMasterVolume, whose needNotify flag decides whether a change is announced.
    /// </summary>
    event EventHandler<ClassicMasterVolumeChangedEventArgs> ClassicMasterVolumeChangedEvent;

    /// <summary>
    /// Raised when the session's ModeId changes. Handlers should re-read ModeId and the settings of
    /// the new mode, since the classic and streamer getters each serve one mode.
    /// </summary>
    event EventHandler<ModeChangedEventArgs> ModeChanged;
}
