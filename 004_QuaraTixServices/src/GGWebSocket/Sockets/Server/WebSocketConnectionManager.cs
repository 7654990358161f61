/*
 * Keeps open connections in a thread-safe map keyed by Guid and broadcasts text to each of them.
 */
using System;
using System.Collections.Concurrent;
using System.Text;

namespace QuaraTix.Services.GGWebSocket.Sockets.Server
{
    public class WebSocketConnectionManager : IWebSocketConnectionManager
    {
        public ConcurrentDictionary<Guid, IWebSocketConnection> Connections { get; }

        public WebSocketConnectionManager()
        {
            Connections = new ConcurrentDictionary<Guid, IWebSocketConnection>();
        }

        public void AddConnection(Guid id, IWebSocketConnection connection)
        {
            // A duplicate id keeps the connection already stored and drops the new one; removing
            // an unknown id does nothing.
            Connections.TryAdd(id, connection);
        }

        public void RemoveConnection(Guid id)
        {
            Connections.TryRemove(id, out _);
        }

        public void SendMessage(string message)
        {
            //Broadcast message to all users
            foreach (var connection in Connections.Values)
            {
                var msg = Encoding.UTF8.GetBytes(message);
                // Each connection gets the whole string as one final UTF-8 text frame; with no
                // connections nothing is sent.
                connection.SendText(msg, true);
            }
        }
    }
}
