/*
 * Serves the external WebSocket endpoint. It accepts the upgrade, wraps the socket in a
 * WebSocketConnection, and registers it under a fresh Guid in the External group. It then sends a
 * client-connected JSON message and holds the request open until the connection's completion
 * source finishes, after which the connection is unregistered. Requests that are not WebSocket
 * upgrades get 400.
 */
using System;
using System.Threading.Tasks;
using System.Text;

using Microsoft.AspNetCore.Http;

using GG.Models.WebSocket;
using GG.Models.WebSocket.Events;
using GG.Services.Socket;
using GG.Services.Socket.Adapters;
using GG.Services.Socket.Server;

using SteelSeries.GG.Logging;

using System.Text.Json;

namespace GG.Executable.ExternalApi;

public static class ExternalWebSocketEndpoint
{
    public static async Task Connect(HttpContext context, IWebSocketConnectionManager connectionManager, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(connectionManager);
        ArgumentNullException.ThrowIfNull(logger);

        if (context.WebSockets.IsWebSocketRequest)
        {
            using (var webSocket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false))
            {
                // The connection receives this source, and awaiting its task below is what keeps
                // the HTTP request alive.
                var connectionCompletionSource = new TaskCompletionSource();

                using (var connection = new WebSocketConnection(new WebSocketAdapter(webSocket), connectionCompletionSource, logger, true))
                {

                    var connectionId = Guid.NewGuid();
                    connectionManager.AddConnection(connectionId, connection, ConnectionGroup.External);

                    var connectedMessage = JsonSerializer.Serialize(NewClientConnectedMessage.Build());
                    // The message is serialized to JSON and sent as UTF-8 text.
                    connection.SendText(Encoding.UTF8.GetBytes(connectedMessage), true);

                    // keep the connection open
                    await connectionCompletionSource.Task.ConfigureAwait(false);

                    // Clean up connection
                    connectionManager.RemoveConnection(connectionId);
                }

                // Returning here skips the 400 status that is only meant for non-WebSocket
                // requests.
                return;
            }
        }

        // Return 400 for bad requests
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
    }
}
