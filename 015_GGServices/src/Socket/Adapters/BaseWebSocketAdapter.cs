/*
 * Wraps a System.Net.WebSockets.WebSocket behind the IWebSocket interface, passing state, send,
 * receive and close calls unchanged to the wrapped socket. Subclasses only add construction or
 * connecting. Disposing the adapter disposes the wrapped socket, so the adapter owns it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;

namespace GG.Services.Socket.Adapters;

[ExcludeFromCodeCoverage]
public abstract class BaseWebSocketAdapter : IWebSocket
{
    private readonly WebSocket _client;

    protected BaseWebSocketAdapter(WebSocket client)
    {
        _client = client;
    }

    public WebSocketState State => _client.State;

    public Task CloseAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
    {
        return _client.CloseAsync(closeStatus, statusDescription, cancellationToken);
    }

    public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
    {
        return _client.SendAsync(buffer, messageType, endOfMessage, cancellationToken);
    }

    public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
    {
        return _client.ReceiveAsync(buffer, cancellationToken);
    }

    public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
    {
        return _client.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// When disposing is false, nothing is released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _client?.Dispose();
        }
    }
}
