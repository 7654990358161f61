/*
 * Keeps connections keyed by Guid and sends string messages through them. Each connection writes
 * byte buffers with an end-of-message flag.
 */
using System;

namespace QuaraTix.Services.GGWebSocket.Sockets.Server;

public interface IWebSocketConnection
{
    void SendText(byte[] buffer, bool endOfMessage);
}

public interface IWebSocketConnectionManager
{
    void AddConnection(Guid id, IWebSocketConnection connection);
    void RemoveConnection(Guid id);
    void SendMessage(string message);
}
