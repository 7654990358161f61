/*
 * Sends event messages to a websocket connection group, then raises MessageSent for in-process
 * listeners when the group is Service or All. Errors on either side are logged and never thrown to
 * the caller.
 */
using GG.Models.Eventing;
using GG.Models.WebSocket;
using GG.Services.Socket.Server;
using SteelSeries.GG.Logging;

namespace GG.Services.EventManager;

public class EventManagerService : IEventManagerService
{
    private readonly ILogger _logger;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;

    public event EventHandler<EventMessageSentEventArgs>? MessageSent;

    public EventManagerService( ILogger logger, IWebSocketConnectionManager webSocketConnectionManager )
    {
        _logger = logger ?? throw new ArgumentNullException( nameof( logger ) );
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException( nameof( webSocketConnectionManager ) );
    }

    public void SendMessage( EventMessage message, ConnectionGroup connectionGroup, Guid skipClient = default )
    {
        try
        {
            _webSocketConnectionManager.SendMessage( message, connectionGroup, skipClient );
        }
        catch ( Exception exception )
        {
            _logger.Error( exception, $"Failed to send message to connection group {connectionGroup}." );
            // A failed send returns early, so MessageSent is never raised for a message that did
            // not go out.
            return;
        }

        // Any group other than Service and All is sent over the socket only, with no local
        // notification.
        switch ( connectionGroup )
        {
            case ConnectionGroup.Service:
            case ConnectionGroup.All:
                try
                {
                    MessageSent?.Invoke( this, new EventMessageSentEventArgs { Message = message } );
                }
                catch ( Exception exception )
                {
                    // A throwing subscriber is logged and swallowed, so SendMessage still returns
                    // normally.
                    _logger.Error( exception, "MessageSent event handler failed." );
                }

                break;
        }
    }
}
