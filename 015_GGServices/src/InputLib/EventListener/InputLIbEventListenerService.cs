/*
 * Turns notifications from the native input library into websocket messages for the Service
 * connection group through IEventManagerService. Each method builds one message from its arguments
 * and sends it at once, keeping no state between calls.
 */
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.Socket.Server;

namespace GG.Services.InputLib.EventListener
{
    public class InputLIbEventListenerService : IInputLibEventListenerService
    {
        private readonly IEventManagerService _eventManagerService;

        public InputLIbEventListenerService(IEventManagerService eventManagerService)
        {
            _eventManagerService = eventManagerService ??
                                   throw new System.ArgumentNullException(nameof(eventManagerService));
        }

        public void OnSSECommandBinding(int commandId)
        {
            _eventManagerService.SendMessage(SseCommandBindingMessage.Build(commandId), ConnectionGroup.Service);
        }

        public void OnKeyboardShortcut(int shortcutId)
        {
            _eventManagerService.SendMessage(KeyboardShortcutMessage.Build(shortcutId), ConnectionGroup.Service);
        }

        public void OnPrismSyncResetIdleTimer()
        {
            _eventManagerService.SendMessage(PrismSyncResetIdleMessage.Build(), ConnectionGroup.Service);
        }

        /// <summary>
        /// triggerType and code are passed unchanged into PrismSyncTriggerMessage.
        /// </summary>
        public void OnPrismSyncTrigger(byte triggerType, ushort code)
        {
            _eventManagerService.SendMessage(PrismSyncTriggerMessage.Build(triggerType, code), ConnectionGroup.Service);
        }
    }
}
