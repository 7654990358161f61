/*
 * Binds an event name to a callback taking the event's data as one object; the constructor sets
 * both.
 */
namespace QuaraTix.Models.Socket
{
    public class GGWebSocketEvent
    {
        public string EventName { get; set; }
        public WebSocketEventHandler.WebSocketCallbackFunc Callback { get; set; }

        public GGWebSocketEvent(string eventName, WebSocketEventHandler.WebSocketCallbackFunc callback)
        {
            EventName = eventName;
            Callback = callback;
        }
    }
}
