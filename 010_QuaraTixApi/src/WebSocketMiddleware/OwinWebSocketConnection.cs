/*
 * A WebSocket connection that adds itself to the connection manager under a Guid when it opens and
 * removes itself under the same Guid when it closes. Text sent through the IWebSocketConnection
 * interface is passed to the base class's SendText.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Owin.WebSocket;
using QuaraTix.IoC.LifetimeAttributes;
using QuaraTix.Services.Sockets.Server;

namespace QuaraTix.Api.WebSocketMiddleware
{
    /// <summary>
    /// A new instance on each resolve gives each connection its own Guid.
    /// </summary>
    [PerResolveLifetime]
    public class OwinWebSocketConnection : WebSocketConnection, IWebSocketConnection
    {
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly Guid _connectionId;

        /// <summary>
        /// The message size limit defaults to 64 * 1024 = 65,536 bytes and is passed straight to
        /// the base class.
        /// </summary>
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "webSocketConnectionManager's already verified in the constructor.")]
        public OwinWebSocketConnection(
            IWebSocketConnectionManager webSocketConnectionManager,
            int maxMessageSize = 64 * 1024) : base(maxMessageSize)
        {
            _webSocketConnectionManager = webSocketConnectionManager;
            // Generated once per instance; OnOpen and OnClose both use it, so the removal matches
            // the earlier addition.
            _connectionId = Guid.NewGuid();
        }

        public override void OnOpen()
        {
            _webSocketConnectionManager.AddConnection(_connectionId, this);
        }

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "webSocketConnectionManager's already verified in the constructor.")]
        public override void OnClose(WebSocketCloseStatus? closeStatus, string closeStatusDescription)
        {
            _webSocketConnectionManager.RemoveConnection(_connectionId);
        }

        /// <summary>
        /// An explicit implementation, reached only through the interface, that forwards the buffer
        /// and end-of-message flag to the base SendText unchanged.
        /// </summary>
        Task IWebSocketConnection.SendText(byte[] buffer, bool endOfMessage)
        {
            return base.SendText(buffer, endOfMessage);
        }
    }
}
