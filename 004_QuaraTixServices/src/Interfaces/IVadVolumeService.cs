using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Models.Volumes;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents a service for managing VAD (Virtual Audio Device) volumes.
    /// </summary>
    public interface IVadVolumeService
    {
        /// <summary>
        /// Register and Unregister bracket the service's active period.
        /// </summary>
        void Register();

        void Unregister();

        /// <summary>
        /// Gets the ID of the associated mode.
        /// </summary>
        ModeId ModeId { get; }

        /// <summary>
        /// Retrieves the volume settings for the streamer.
        /// </summary>
        /// <returns>The volume settings for the streamer.</returns>
        VolumeInfo GetStreamerVolumeSettings();

        /// <summary>
        /// Gets the streaming volume for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="role">The role of the device.</param>
        /// <returns>The streaming volume.</returns>
        float GetStreamingVolume(StreamRedirectionId id, DeviceRole role);

        /// <summary>
        /// Gets the streaming mute status for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="role">The role of the device.</param>
        /// <returns>The streaming mute status.</returns>
        bool GetStreamingMute(StreamRedirectionId id, DeviceRole role);

        /// <summary>
        /// Gets the streamer master volume for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <returns>The streamer master volume.</returns>
        float GetStreamerMasterVolume(StreamRedirectionId id);

        /// <summary>
        /// Gets the streamer master mute status for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <returns>The streamer master mute status.</returns>
        bool GetStreamerMasterMute(StreamRedirectionId id);

        /// <summary>
        /// Sets the streaming volume for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="role">The role of the device.</param>
        /// <param name="volume">The streaming volume.</param>
        VolumeInfo SetStreamingVolume(StreamRedirectionId id, DeviceRole role, float volume, bool needNotify = true);

        /// <summary>
        /// Sets the streaming mute status for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="role">The role of the device.</param>
        /// <param name="mute">The streaming mute status.</param>
        VolumeInfo SetStreamingMute(StreamRedirectionId id, DeviceRole role, bool mute, bool needNotify = true);

        /// <summary>
        /// Sets the streamer master volume for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="volume">The streamer master volume.</param>
        VolumeInfo SetStreamerMasterVolume(StreamRedirectionId id, float volume, bool needNotify = true);

        /// <summary>
        /// Sets the streamer master mute status for the VAD.
        /// </summary>
        /// <param name="id">The ID of the stream redirection.</param>
        /// <param name="mute">The streamer master mute status.</param>
        VolumeInfo SetStreamerMasterMute(StreamRedirectionId id, bool mute, bool needNotify = true);

        /// <summary>
        /// Retrieves the volume settings for the classic audio sinks.
        /// </summary>
        /// <returns>A VolumeInfo object containing the volume settings for each classic VAD.</returns>
        VolumeInfo GetClassicVolumeSettings();

        /// <summary>
        /// Classic volume is kept per device role, separately from the streamer volumes keyed by
        /// redirection.
        /// </summary>
        float GetClassicVolume(DeviceRole role);

        bool GetClassicMute(DeviceRole role);

        /// <summary>
        /// The master mute applies to all classic roles at once.
        /// </summary>
        bool GetClassicMasterMute();

        /// <summary>
        /// Read-only here; it changes only through SetClassicMasterVolume.
        /// </summary>
        float ClassicMasterVolume { get; }

        /// <summary>
        /// Unlike the streaming setters, this one takes no needNotify flag.
        /// </summary>
        VolumeInfo SetClassicVolume(DeviceRole role, float volume);

        /// <summary>
        /// Passing needNotify false updates the value without raising the change event, for batch
        /// updates.
        /// </summary>
        VolumeInfo SetClassicMute(DeviceRole role, bool mute, bool needNotify = true);

        /// <summary>
        /// Returns the updated volume settings.
        /// </summary>
        VolumeInfo SetClassicMasterVolume(float volume);

        /// <summary>
        /// Returns the updated volume settings.
        /// </summary>
        VolumeInfo SetClassicMasterMute(bool mute);

        /// <summary>
        /// Raised for per-role streaming volume or mute changes.
        /// </summary>
        event EventHandler<StreamVolumeChangedEventArgs> StreamVolumeChangedEvent;

        /// <summary>
        /// Raised for streamer master volume or mute changes.
        /// </summary>
        event EventHandler<StreamMasterVolumeChangedEventArgs> StreamMasterVolumeChangedEvent;

        /// <summary>
        /// Raised for classic volume or mute changes.
        /// </summary>
        event EventHandler<ClassicVolumeChangedEventArgs> ClassicVolumeChangedEvent;

        /// <summary>
        /// Raised when the mode changes; ModeId reports the current mode.
        /// </summary>
        event EventHandler<ModeChangedEventArgs> ModeChanged;
    }
}
