using QuaraTix.Models.AudioSettings;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Holds the chat mix. The user and device setters both update it and raise
    /// ChatMixStatusChanged.
    /// </summary>
    public interface IChatMixService
    {
        /// <summary>
        /// Gets the content of the mixer.
        /// </summary>
        /// <value>
        /// The content of the mixer.
        /// </value>
        QuaraTix.Models.AudioSettings.ChatMix Data { get; }

        /// <summary>
        /// Sets the chat mix from the user.
        /// </summary>
        /// <param name="data">The chat mix data.</param>
        void SetChatMixFromUser(QuaraTix.Models.AudioSettings.ChatMix data);

        /// <summary>
        /// Sets the chat mix from the device.
        /// </summary>
        /// <param name="mmDeviceIds">The mm device ids.</param>
        /// <param name="gameGainPercentage">The game gain percentage.</param>
        /// <param name="chatGainPercentage">The chat gain percentage.</param>
        void SetChatMixFromDevice(ISet<string> mmDeviceIds, float gameGainPercentage, float chatGainPercentage);

        /// <summary>
        /// Occurs when chat mix status is changed.
        /// </summary>
        event EventHandler ChatMixStatusChanged;
    }
}
