using System;

namespace QuaraTix.Services.GGWebSocket.Sockets.Models
{
    /// <summary>
    /// Incoming text frame; Data is expected to be a JSON WebSocketEvent.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message data.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that represents the message data.
        /// </value>
        public string Data
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        /// <param name="data">
        /// message data.
        /// </param>
        public MessageEventArgs(string data)
        {
            Data = data;
        }
    }
}
