using System;

namespace QuaraTix.Services.GGWebSocket.Sockets.Models
{
    /// <summary>
    /// Close notification carrying a 16-bit connection close code; OnWebSocketClose logs it and
    /// decides whether to reconnect.
    /// </summary>
    public class CloseEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the status code indicating the reason for closure.
        /// </summary>
        /// <remarks>
        /// The status code indicating the reason for the closure.
        /// </remarks>
        /// <value>
        /// One of the connection close codes.
        /// </value>
        public ushort Code
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseEventArgs"/> class.
        /// </summary>
        /// <param name="code">
        /// One of the connection close codes.
        /// </param>
        public CloseEventArgs(ushort code)
        {
            Code = code;
        }
    }
}
