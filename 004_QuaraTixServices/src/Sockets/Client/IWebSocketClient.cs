using System;
using QuaraTix.Services.Sockets.Models;

namespace QuaraTix.Services.Sockets.Client
{
    /// <summary>
    /// Represents a WebSocket client.
    /// </summary>
    public interface IWebSocketClient
    {
        /// <summary>
        /// Occurs when the WebSocket connection is opened.
        /// </summary>
        event EventHandler OnOpen;

        /// <summary>
        /// Occurs when the WebSocket connection is closed.
        /// </summary>
        event EventHandler<CloseEventArgs> OnClose;

        /// <summary>
        /// Occurs when an error occurs during WebSocket communication.
        /// </summary>
        event EventHandler<ErrorEventArgs> OnError;

        /// <summary>
        /// Occurs when a WebSocket message is received.
        /// </summary>
        event EventHandler<MessageEventArgs> OnMessage;

        /// <summary>
        /// Closes the WebSocket connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Connects to the WebSocket server.
        /// </summary>
        void Connect();

        /// <summary>
        /// Sends data over the WebSocket connection.
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <param name="onCompleted">A callback function to be called when the send operation is completed.</param>
        void Send(byte[] data, Action<bool> onCompleted = null);
    }
}
