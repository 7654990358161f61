/*
 * Adds ConnectAsync by keeping a typed ClientWebSocket reference to the same object handed to the
 * base, so connecting and all other calls act on one socket.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;

namespace GG.Services.Socket.Adapters;

[ExcludeFromCodeCoverage]
public class ConnectableWebSocketAdapter : BaseWebSocketAdapter, IConnectableWebSocket
{
    private readonly ClientWebSocket _client;

    public ConnectableWebSocketAdapter(ClientWebSocket client)
        : base(client)
    {
        _client = client;
    }

    public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
    {
        return _client.ConnectAsync(uri, cancellationToken);
    }
}
