using QuaraTix.Models.Events.ChatMix;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Carries chat mix between devices and GG.
    /// </summary>
    public interface IChatMixEventsService
    {
        /// <summary>
        /// Register this instance and subscribe to the events of interest.
        /// </summary>
        void Register();

        /// <summary>
        /// Handles the chat mix as a result of an SSE event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ChatMixEventArgs" /> instance containing the chat mix data.</param>
        /// <exception cref="ArgumentNullException">e</exception>
        void HandleChatMixEvents(object sender, ChatMixEventArgs e);

        /// <summary>
        /// Sends the chat mix.
        /// </summary>
        void SendChatMixEvent(string mmDeviceId, float gameGainPercentage, float chatGainPercentage);

        /// <summary>
        /// Fetches device chat mix.
        /// </summary>
        /// <param name="mmDeviceId">The mm device identifier.</param>
        void FetchDeviceChatMixData(string mmDeviceId);
    }
}
