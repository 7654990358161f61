/*
 * A concrete adapter for an existing WebSocket that adds nothing to the base forwarding.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;

namespace GG.Services.Socket.Adapters;

[ExcludeFromCodeCoverage]
public class WebSocketAdapter : BaseWebSocketAdapter
{
    public WebSocketAdapter(WebSocket client)
        : base(client)
    {
    }
}
