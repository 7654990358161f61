using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents a service for handling stream redirections.
    /// </summary>
    public interface IStreamRedirectionService
    {
        /// <summary>
        /// Raised when a redirection's enabled state changes for a device role.
        /// </summary>
        event EventHandler<StreamRedirectionIsEnabledChangedEventArgs> IsEnabledChanged;
        /// <summary>
        /// Raised when the device a stream redirection targets is changed.
        /// </summary>
        event EventHandler<StreamRedirectionDeviceChangedEventArgs> StreamDeviceChanged;

        /// <summary>
        /// Gets the list of stream redirections.
        /// </summary>
        IEnumerable<StreamRedirection> StreamRedirections { get; }

        /// <summary>
        /// Gets the device ID for the specified stream redirection ID.
        /// </summary>
        /// <param name="id">The stream redirection ID.</param>
        /// <returns>The device ID for the specified stream redirection ID.</returns>
        string GetDeviceId(StreamRedirectionId id);

        /// <summary>
        /// Sets the device ID for the specified stream redirection ID.
        /// </summary>
        /// <param name="id">The stream redirection ID.</param>
        /// <param name="deviceId">The device ID to set.</param>
        StreamRedirection SetDeviceId(StreamRedirectionId id, string deviceId);

        /// <summary>
        /// Determines whether the specified stream redirection ID is enabled for the specified device role.
        /// </summary>
        /// <param name="id">The stream redirection ID.</param>
        /// <param name="role">The device role.</param>
        /// <returns>True if the specified stream redirection ID is enabled for the specified device role; otherwise, false.</returns>
        bool IsEnabled(StreamRedirectionId id, DeviceRole role);

        /// <summary>
        /// Sets the enabled state of the specified stream redirection ID for the specified device role.
        /// </summary>
        /// <param name="id">The stream redirection ID.</param>
        /// <param name="role">The device role.</param>
        /// <param name="isEnabled">True to enable the stream redirection ID for the specified device role; otherwise, false.</param>
        StreamRedirection SetEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled);

        /// <summary>
        /// Raised when the stream monitoring setting changes, so listeners can follow
        /// IsStreamMonitoringEnabled.
        /// </summary>
        event EventHandler<StreamMonitoringStateChangedEventArgs> StreamMonitoringStateChanged;

        /// <summary>
        /// Whether streamed audio is also monitored locally; IsStreamMonitoringLocked reports
        /// whether it may be changed.
        /// </summary>
        bool IsStreamMonitoringEnabled { get; set; }

        /// <summary>
        /// Reports whether stream monitoring is currently locked.
        /// </summary>
        bool IsStreamMonitoringLocked { get; }

        /// <summary>
        /// Volume is set per redirection and per device role, so each role in a stream keeps its
        /// own level.
        /// </summary>
        void SetVolume(StreamRedirectionId id, DeviceRole role, float volume);

        /// <summary>
        /// Mute is kept per redirection and role, separately from volume.
        /// </summary>
        void SetMute(StreamRedirectionId id, DeviceRole role, bool mute);

        /// <summary>
        /// Returns the stored volume for this redirection and role.
        /// </summary>
        float GetVolume(StreamRedirectionId id, DeviceRole role);

        /// <summary>
        /// Returns the stored mute state for this redirection and role.
        /// </summary>
        bool GetMute(StreamRedirectionId id, DeviceRole role);
    }
}
