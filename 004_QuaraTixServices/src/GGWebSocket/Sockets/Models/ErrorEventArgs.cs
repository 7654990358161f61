using System;

namespace QuaraTix.Services.GGWebSocket.Sockets.Models
{
    /// <summary>
    /// Error notification from the socket client; the service only logs the message and does not
    /// change the connection status.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that represents the error message.
        /// </value>
        public string Message
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorEventArgs"/> class.
        /// </summary>
        /// <param name="message">
        /// A <see cref="string"/> that specifies the error message.
        /// </param>
        public ErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
