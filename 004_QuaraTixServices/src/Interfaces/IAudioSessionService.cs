using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Follows audio sessions, and the events are raised only between Register and Unregister.
    /// </summary>
    public interface IAudioSessionService
    {
        /// <summary>
        /// Occurs when new session is created.
        /// </summary>
        event EventHandler<AudioSessionEventArgs> SessionOpened;

        /// <summary>
        /// Occurs when an existing session became inactive.
        /// </summary>
        event EventHandler<AudioSessionEventArgs> SessionClosed;

        /// <summary>
        /// Registers this instance.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Gets the audio sessions for audio devices.
        /// </summary>
        /// <param name="onlySteelSeriesVAD">if set to <c>true</c> [only steel series virtual audio devices].</param>
        /// <param name="removeSteelSeriesVAD">if set to <c>true</c> [remove steel series virtual audio devices].</param>
        IEnumerable<KeyValuePair<AudioDevice, IEnumerable<AudioSession>>> GetDevicesAudioSessions(
            bool onlySteelSeriesVAD,
            bool removeSteelSeriesVAD);

        /// <summary>
        /// Gets the audio sessions assigned to the audio device with the specified identifier.
        /// </summary>
        /// <param name="deviceId">The audio device identifier.</param>
        IEnumerable<AudioSession> GetDeviceAudioSessions(string deviceId);

        /// <summary>
        /// Gets set of audio devices assigned to the specified process.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        IEnumerable<string> GetProcessDeviceIds(int processId);
    }
}
