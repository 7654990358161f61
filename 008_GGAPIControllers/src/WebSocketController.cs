/*
 * Upgrades HTTP requests on /sock and /eventing to WebSocket connections. Each connection stays
 * registered with the connection manager, tagged with its group, for as long as it lives.
 */
using GG.Services.Socket;
using GG.Services.Socket.Adapters;
using GG.Services.Socket.Server;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers
{
    [Route("/")]
    public class WebSocketController : ControllerBase
    {
        private readonly IServiceProvider _services;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;

        public WebSocketController(
            IServiceProvider services,
            IWebSocketConnectionManager webSocketConnectionManager)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        }

        /// <summary>
        /// The completion source goes to the new connection, and the action waits on it. Afterwards
        /// it unregisters the id, and the nested usings dispose the connection before the socket.
        /// </summary>
        private async Task Connect(ConnectionGroup connectionGroup)
        {
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                using (System.Net.WebSockets.WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false))
                {
                    TaskCompletionSource tcs = new TaskCompletionSource();

                    // ActivatorUtilities resolves the connection's other constructor arguments
                    // from the service provider and takes the adapter and completion source as
                    // given.
                    using (WebSocketConnection connection = ActivatorUtilities.CreateInstance<WebSocketConnection>(_services, new WebSocketAdapter(webSocket), tcs))
                    {
                        // A fresh Guid per connection keeps ids distinct, so RemoveConnection
                        // below drops only this one.
                        Guid connectionId = Guid.NewGuid();

                        _webSocketConnectionManager.AddConnection(connectionId, connection, connectionGroup);

                        await tcs.Task.ConfigureAwait(false);

                        _webSocketConnectionManager.RemoveConnection(connectionId);
                    }
                }
            }
            else
            {
                HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
            }
        }

        /// <summary>
        /// There is no HTTP verb attribute, so the route matches any method; the upgrade check in
        /// Connect decides what happens.
        /// </summary>
        [Route("sock")]
        public async Task ConnectSock()
        {
            await Connect(ConnectionGroup.Sock);
        }

        [Route("eventing")]
        public async Task ConnectEventing()
        {
            await Connect(ConnectionGroup.Eventing);
        }
    }
}
