using GG.Logging;
using GG.Models.WebSocket;
using GG.Services.ApplicationSettings;
using System;
using System.Runtime.InteropServices;

namespace GG.Services.Socket.Server;

/// <summary>
/// All sends to both the Service and the Frontend groups. The endpoints name the group they add
/// connections to: Sock (/sock) is a Frontend connection; Eventing (/eventing) and External
/// (/externalSock) are Service connections, and DEFAULT_GG, under which events from the external
/// socket are forwarded, is the Service group too.
/// </summary>
public enum ConnectionGroup
{
    Service,
    Frontend,
    All,
    Sock,
    Eventing,
    External,
    DEFAULT_GG,
}

/// <summary>
/// Tracks socket connections by id and group and routes messages to them.
/// </summary>
public interface IWebSocketConnectionManager
{
    void AddConnection(Guid id, IWebSocketConnection connection, ConnectionGroup connectionGroup);

    void RemoveConnection(Guid id);

    /// <summary>
    /// A default skipClient means that no connection is skipped.
    /// </summary>
    void SendMessage(WebSocketEvent message, ConnectionGroup connectionGroup, Guid skipClient = default);

    /// <summary>
    /// The delegate is called for messages with this event name that arrive from this group.
    /// </summary>
    void RegisterReceiveDelegate(ConnectionGroup connectionGroup, string eventName, ReceiveDelegate receiveDelegate);

    void ForwardMessage(Guid id, ConnectionGroup connectionGroup, WebSocketEvent message);
}

public delegate void ReceiveDelegate(object sender, Guid id, string eventName, WebSocketEvent message);
