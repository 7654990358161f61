/*
 * Sends a text buffer on one connection, with a flag saying whether it ends the message.
 */
namespace QuaraTix.Services.Sockets.Server
{
    public interface IWebSocketConnection
    {
        void SendText(byte[] buffer, bool endOfMessage);
    }
}
