/*
 * Holds a settable callback that receives one object argument.
 */
namespace QuaraTix.Models.Socket
{
    public class WebSocketEventHandler(WebSocketEventHandler.WebSocketCallbackFunc callback)
    {
        public delegate void WebSocketCallbackFunc(object data);

        /// <summary>
        /// Adapts a parameterless callback by ignoring the passed data.
        /// </summary>
        public WebSocketEventHandler(Action callback) : this((_) => callback()) { }

        public WebSocketCallbackFunc Callback { get; set; } = callback;
    }
}
