using QuaraTix.IoC;
using System;

namespace QuaraTix.Services.Sockets.Server
{
    /// <summary>
    /// Represents a manager for WebSocket connections.
    /// </summary>
    [Service(Lifetime.Singleton)]
    public interface IWebSocketConnectionManager
    {
        /// <summary>
        /// Adds a new WebSocket connection to the manager.
        /// </summary>
        /// <param name="id">The unique identifier of the connection.</param>
        /// <param name="connection">The WebSocket connection.</param>
        void AddConnection(Guid id, IWebSocketConnection connection);

        /// <summary>
        /// Removes a WebSocket connection from the manager.
        /// </summary>
        /// <param name="id">The unique identifier of the connection.</param>
        void RemoveConnection(Guid id);

        /// <summary>
        /// Sends a text message to all connected WebSocket clients.
        /// </summary>
        /// <param name="message">The message to send.</param>
        void SendMessage(string message);
    }
}
