/*
 * Applies a step to the chat mix balance and pushes the result to the frontend over the websocket
 * connection. SetChatmix reads the current state and balance from the chat mix service, clamps the
 * new balance, stores it through the service, then serializes it as a chat mix data event and
 * sends it. Errors while setting are logged along with the action source. Errors while sending are
 * logged separately inside SendChatMixDataToClient, so neither kind reaches the caller.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.ChatMix;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using System;

namespace QuaraTix.Services.EventActionHandlers.ChatMix
{
    public class ChatMixActionHandler : IChatMixActionHandler
    {
        private readonly ILogger _logger;
        private readonly IChatMixService _chatMixService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;

        public ChatMixActionHandler(ILogger logger, IChatMixService chatMixService, IWebSocketConnectionManager webSocketConnectionManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _chatMixService = chatMixService ?? throw new ArgumentNullException(nameof(chatMixService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        }

        public void SetChatmix(ActionSource source, float balanceStep)
        {
            try
            {
                // Steps are ignored unless the chat mix state is Enabled.
                if (_chatMixService.Data.State != ChatMixState.Enabled)
                {
                    return;
                }

                // Balance is kept in -1..1, so a step past either end stops there: 0.9 plus a step
                // of 0.25 gives 1.15, which is clamped to 1.
                var newBalanceValue = Math.Clamp(_chatMixService.Data.Balance + balanceStep, -1, 1);
                // Only Balance is set, and other members of the new object keep their defaults;
                // this same object is both stored and sent.
                var newChatMixData = new QuaraTix.Models.AudioSettings.ChatMix() { Balance = newBalanceValue };
                // The balance is set first; the frontend receives it only if the set succeeds.
                _chatMixService.SetChatMixFromUser(newChatMixData);
                SendChatMixDataToClient(newChatMixData);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot change ChatMix balance from source '{source}'.");
            }
        }

        /// <summary>
        /// Its own try block means a failed serialize or send is only logged and does not undo the
        /// balance already set.
        /// </summary>
        private void SendChatMixDataToClient(QuaraTix.Models.AudioSettings.ChatMix data)
        {
            var evt = new WebSocketEvent
            {
                Event = WebSocketEvents.SonarEventChatMixData,
                Data = data
            };

            try
            {
                var message = JsonConvert.SerializeObject(evt);
                _webSocketConnectionManager.SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send chatmix data back to the frontend");
            }
        }
    }
}
