/*
 * Supplies two chat-mix actions and reports chat-mix balance changes back as action events. The
 * actions are created once in the constructor and the same list is returned on every call. Their
 * last delegate calls SetChatmix with a hardware source: +0.05 for CHATMIX_CHAT and −0.05 for
 * CHATMIX_GAME. Their value delegate always returns an empty string. When the chat-mix service
 * raises a balance change, the direction of the change picks an event action. A matching action is
 * then looked up, and if one is found, a value-changed event with a null value is sent through the
 * base class.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Models.SubAppActions.ActionInfo;
using QuaraTix.Services.ChatMix;
using QuaraTix.Services.EventActionHandlers.ChatMix;
using QuaraTix.Services.GGWebSocket;

namespace QuaraTix.Services.ActionNotification.ActionProvider
{
    public class ChatmixActionProvider : ActionProvider
    {
        private const float ChatMixBalanceStep = .05f;
        
        private readonly IChatMixActionHandler _chatMixActionHandler;
        /// <summary>
        /// This exact instance is handed out by GetActions, so every caller shares and can see the
        /// same list.
        /// </summary>
        private readonly List<IActionBase> _actions;

        public ChatmixActionProvider(
            IChatMixActionHandler chatMixActionHandler,
            IChatMixService chatMixService,
            IGGWebSocketService ggWebSocketService) : base(ggWebSocketService)
        {
            _chatMixActionHandler = chatMixActionHandler ?? throw new ArgumentNullException(nameof(chatMixActionHandler));
            // The chat-mix service is needed only to subscribe to its event, so it is checked but
            // not stored.
            ArgumentNullException.ThrowIfNull(chatMixService, nameof(chatMixService));

            // Created before subscribing so that the handler always has actions to search.
            _actions = CreateActions();

            chatMixService.ChatMixBalanceChanged += OnChatMixChangedHandler;
        }

        public override List<IActionBase> GetActions()
        {
            return _actions;
        }

        private List<IActionBase> CreateActions()
        {
            var actions = new List<IActionBase>
            {
                new Models.SubAppActions.Action.ChatMix(
                    new Guid("{12B9E3F0-9403-4181-981E-1EA6C1889418}"),
                    "CHATMIX_CHAT",
                    EventAction.ChatMixChat,
                    Array.Empty<string>(),
                    () => string.Empty,
                    _ => _chatMixActionHandler.SetChatmix(ActionSource.Hardware, ChatMixBalanceStep)),
                new Models.SubAppActions.Action.ChatMix(
                    new Guid("{8773F4C4-CBC3-4BC0-991B-3CF8317EB669}"),
                    "CHATMIX_GAME",
                    EventAction.ChatMixGame,
                    Array.Empty<string>(),
                    () => string.Empty,
                    _ => _chatMixActionHandler.SetChatmix(ActionSource.Hardware, -ChatMixBalanceStep))
            };

            return actions;
        }

        private void OnChatMixChangedHandler(object sender, ChatMixBalanceEventArgs e)
        {
            // Only a strict rise counts as chat. For example, a change from 0.50 to 0.55 selects
            // ChatMixChat, while 0.50 to 0.50 or 0.50 to 0.45 selects ChatMixGame.
            var event_action = e.NewBalance > e.OldBalance ? EventAction.ChatMixChat : EventAction.ChatMixGame;

            // Only actions whose type is Toggle can match.
            var action = GetChatMixBalanceEventAction(Models.SubAppActions.ActionType.Toggle, event_action);

            if (action == null)
            {
                // Nothing is sent when no action passes all three checks.
                return;
            }

            SendActionValueChangedEvent(action, null);
        }

        private IActionBase GetChatMixBalanceEventAction(Models.SubAppActions.ActionType actionType, EventAction eventAction)
        {
            // Returns the first action that matches the type and the event action and accepts a
            // new ChatMixBalance through IsAction, or null if none does.
            return _actions.Find(x => 
                x.Type == actionType && 
                x.EventAction == eventAction && 
                x.IsAction(new ChatMixBalance()));
        }
    }
}
