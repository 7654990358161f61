/*
 * Turns keyboard shortcut events from the GG web socket into ShortcutTriggered events. Register
 * subscribes a handler for one event name, and Unregister removes it. A flag makes repeated calls
 * to either method do nothing. Incoming data is dropped unless its shortcut id is recognised by
 * Shortcuts. The id is then mapped to an action and raised with the keyboard shortcut source.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.Events.KeyboardShortcut;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket;

namespace QuaraTix.Services.KeyboardShortcuts
{
    public class KeyboardShortcutEventsService : IKeyboardShortcutEventsService
    {
        /// <summary>
        /// The event name used both to register and to unregister with the web socket service.
        /// </summary>
        private const string EventKeyboardShortcut = "EVENT_KEYBOARD_SHORTCUT";
        private const ActionSource ActionKeyboardShortcut = ActionSource.KeyboardShortcut;

        public event EventHandler<ActionEventArgs> ShortcutTriggered;
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;
        /// <summary>
        /// Tracks whether the handler is currently registered with the web socket. Register and
        /// Unregister check it before acting.
        /// </summary>
        private bool _registered;

        public KeyboardShortcutEventsService(IGGWebSocketService ggWebSocketService, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");
            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");
        }

        public void Register()
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            if (_registered)
            {
                // Returning early prevents a second registration of the same event name.
                return;    
            }
            _ggWebSocketService.RegisterEvent<KeyboardShortcutData>(EventKeyboardShortcut, OnGgWebSocketKeyboardShortcutEventHandler);
            _registered = true;
        }

        public void Unregister()
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            if (!_registered)
            {
                return;
            }
            
            _ggWebSocketService.UnregisterEvent(EventKeyboardShortcut);
            _registered = false;
        }

        private void OnGgWebSocketKeyboardShortcutEventHandler(KeyboardShortcutData keyboardShortcutData)
        {
            // Null payloads and shortcut ids that Shortcuts does not treat as its own are ignored
            // silently, so subscribers only see mapped actions.
            if (keyboardShortcutData == null || !Shortcuts.IsSonarShortcut(keyboardShortcutData.ShortcutId))
            {
                return;
            }
            
            var arg = new ActionEventArgs(ActionKeyboardShortcut, Shortcuts.GetShortcutAction(keyboardShortcutData.ShortcutId));
            _logger.Debug($"Received Shortcut {keyboardShortcutData.ShortcutId}");

            // The null-conditional invoke skips raising the event when nobody has subscribed.
            ShortcutTriggered?.Invoke(this, arg);
        }
    }
}
