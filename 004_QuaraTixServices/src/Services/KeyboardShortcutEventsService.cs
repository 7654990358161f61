/*
 * Turns EVENT_KEYBOARD_SHORTCUT websocket events into ShortcutTriggered events whose
 * ActionEventArgs carry the KeyboardShortcut source. The constructor builds one GGWebSocketEvent
 * entry under a fixed callback id. Register and Unregister pass that same list to the websocket
 * service, and _registered makes repeated calls do nothing. Incoming data must be a JObject
 * holding KeyboardShortcutData, and ids that Shortcuts.IsSonarShortcut rejects are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.Events.KeyboardShortcut;
using QuaraTix.Models.Socket;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class KeyboardShortcutEventsService : IKeyboardShortcutEventsService
    {
        private const string EventKeyboardShortcut = "EVENT_KEYBOARD_SHORTCUT";
        private const string EventKeyboardShortcutId = "QuaraTix.KeyboardShortcutService.KeyboardShortcutEvent";
        private const ActionSource ActionKeyboardShortcut = ActionSource.KeyboardShortcut;
        private readonly List<GGWebSocketEvent> _ggEvents = new();
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;

        /// <summary>
        /// Stays false when RegisterEvents throws, so a later Register tries again.
        /// </summary>
        private bool _registered;

        public KeyboardShortcutEventsService(IGGWebSocketService ggWebSocketService, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");
            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");
            _ggEvents.Add(new GGWebSocketEvent(EventKeyboardShortcut, EventKeyboardShortcutId, OnGgWebSocketKeyboardShortcutEventHandler));
        }

        public event EventHandler<ActionEventArgs> ShortcutTriggered;

        public void Register()
        {
            using (_logger.TimeAnalysis())
            {
                if (_registered == false)
                {
                    _ggWebSocketService.RegisterEvents(_ggEvents);
                    _registered = true;
                }
            }
        }

        public void Unregister()
        {
            using (_logger.TimeAnalysis())
            {
                if (_registered)
                {
                    _ggWebSocketService.UnregisterEvents(_ggEvents);
                    _registered = false;
                }
            }
        }

        private void OnGgWebSocketKeyboardShortcutEventHandler(dynamic data)
        {
            if (data is JObject jObject)
            {
                KeyboardShortcutData keyboardShortcutData;
                try
                {
                    // Only JsonSerializationException is caught; any other conversion error
                    // propagates out of the callback.
                    keyboardShortcutData = jObject.ToObject<KeyboardShortcutData>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }

                // Rejected ids are dropped without logging.
                if (Shortcuts.IsSonarShortcut(keyboardShortcutData.ShortcutId) == false)
                {
                    return;
                }

                ActionEventArgs action = new(ActionKeyboardShortcut, Shortcuts.GetShortcutAction(keyboardShortcutData.ShortcutId));
                _logger.Debug($"Received Shortcut {keyboardShortcutData.ShortcutId}");
                // With no subscribers, the action is built and logged but goes nowhere.
                ShortcutTriggered?.Invoke(this, action);
            }
            else
            {
                // Any payload that is not a JObject, including null, is logged with its text and
                // dropped.
                _logger.Error($"Unexpected event data: {data}");
            }
        }
    }
}
