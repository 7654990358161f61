using System.Net.WebSockets;

namespace GG.Services.Socket;

/// <summary>
/// The calls that GG makes on a websocket, so that a connection can be given any socket that
/// stands behind them (the adapters wrap the framework's WebSocket).
/// </summary>
public interface IWebSocket : IDisposable
{
    WebSocketState State { get; }

    Task CloseAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken);

    Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken);
}
