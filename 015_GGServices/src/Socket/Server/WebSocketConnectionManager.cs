/*
 * Keeps a registry of websocket connections split into service and frontend groups and routes JSON
 * messages among them. AddConnection files each connection by group and subscribes to its
 * ReceiveEvent. Incoming text is deserialized into a WebSocketEvent and dispatched to the
 * delegates registered for that event name in the group, then to the catch-all delegates
 * registered under the empty string. SendMessage serializes once and sends the bytes to every
 * connection in the chosen groups except the one to skip. ForwardMessage feeds a message into the
 * same dispatch without going through a socket.
 */
using GG.Models.WebSocket;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Services.Socket.Server;

public class WebSocketConnectionManager : IWebSocketConnectionManager
{
    private readonly ILogger _logger;
    private readonly ConcurrentDictionary<Guid, IWebSocketConnection> _serviceConnections = new();
    private readonly ConcurrentDictionary<Guid, IWebSocketConnection> _frontendConnections = new();
    /// <summary>
    /// Keyed by event name, where the empty-string key holds catch-all delegates; the bags allow
    /// registration from several threads at once.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentBag<ReceiveDelegate>> _serviceReceiveDelegates = new();
    private readonly ConcurrentDictionary<string, ConcurrentBag<ReceiveDelegate>> _frontendReceiveDelegates = new();

    public WebSocketConnectionManager(ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        _logger = logger;
    }

    public void AddConnection(
        Guid id,
        IWebSocketConnection connection,
        ConnectionGroup connectionGroup)
    {
        // Service, Eventing, External and DEFAULT_GG share one map, and Frontend and Sock share
        // the other; any other value throws before the receive handler is attached.
        switch (connectionGroup)
        {
            case ConnectionGroup.Service:
            case ConnectionGroup.Eventing:
            case ConnectionGroup.External:
            case ConnectionGroup.DEFAULT_GG:
                // TryAdd leaves an existing entry with the same id in place.
                _serviceConnections.TryAdd(id, connection);
                break;
            case ConnectionGroup.Frontend:
            case ConnectionGroup.Sock:
                _frontendConnections.TryAdd(id, connection);
                break;
            default:
                throw new ArgumentException("connection group cannot be `All`");
        }

        // The lambda captures the group and id, so every received message is dispatched with its
        // origin.
        connection.ReceiveEvent += (sender, message) => {
            ReceiveEvent(sender, connectionGroup, id, message);
        };
    }

    public void RemoveConnection(Guid id)
    {
        // An id may be in either map, so both are tried; an unknown id changes nothing.
        _serviceConnections.TryRemove(id, out _);
        _frontendConnections.TryRemove(id, out _);
    }

    /// <summary>
    /// The default skipClient is Guid.Empty, which matches no real connection unless one was added
    /// under that id.
    /// </summary>
    public void SendMessage(WebSocketEvent message, ConnectionGroup connectionGroup, Guid skipClient = default)
    {
        try
        {
            // CA1869 - The cached options suggestion can be ignored.
            var serializedMessage = JsonSerializer.Serialize(message);
            var buffer = Encoding.UTF8.GetBytes(serializedMessage);

            // All matches both conditions and reaches every connection. A service-side group sends
            // to the whole service map: for example, Eventing also reaches External and DEFAULT_GG
            // connections.
            if (connectionGroup is ConnectionGroup.Service or ConnectionGroup.All or ConnectionGroup.Eventing or ConnectionGroup.External or ConnectionGroup.DEFAULT_GG)
            {
                foreach (var connection in _serviceConnections)
                {
                    if (connection.Key == skipClient)
                    {
                        continue;
                    }

                    // A throw from one send is logged and the loop moves on to the next connection.
                    try
                    {
                        connection.Value.SendText(buffer, true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Unable to send message: " + message.Event + ". Error: " + e.Message);
                    }
                }
            }

            if (connectionGroup is ConnectionGroup.Frontend or ConnectionGroup.All or ConnectionGroup.Sock)
            {
                foreach (var connection in _frontendConnections)
                {
                    if (connection.Key == skipClient)
                    {
                        continue;
                    }

                    try
                    {
                        connection.Value.SendText(buffer, true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Unable to send message: " + message.Event + ". Error: " + e.Message);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // This outer catch covers serialization failures, which happen before any send.
            _logger.Error("Unable to send message: " + message.Event + ". Error: " + e.Message);
        }
    }

    private void ReceiveEvent(object? sender, ConnectionGroup connectionGroup, Guid id, string message)
    {
        try
        {
            // A JSON literal null deserializes to null and is turned into a JsonException. Only
            // JsonException is caught, so exceptions thrown by delegates reach the connection that
            // raised the event.
            var eventMessage = JsonSerializer.Deserialize<WebSocketEvent>(message)
                ?? throw new JsonException("websocket message doesn't match event schema");

            DispatchReceiveDelegates(sender, connectionGroup, id, eventMessage);
        }
        catch (JsonException e)
        {
            _logger.Warning($"bad json payload from {id}: {e.Message}");
        }
    }

    public void ForwardMessage(Guid id, ConnectionGroup connectionGroup, WebSocketEvent message)
    {
        // The sender is null because no socket is involved.
        DispatchReceiveDelegates(null, connectionGroup, id, message);
    }

    private void DispatchReceiveDelegates(object? sender, ConnectionGroup connectionGroup, Guid id, WebSocketEvent eventMessage)
    {
        var receiveDelegates = connectionGroup switch
        {
            ConnectionGroup.Service or ConnectionGroup.Eventing or ConnectionGroup.External or ConnectionGroup.DEFAULT_GG => _serviceReceiveDelegates,
            ConnectionGroup.Frontend or ConnectionGroup.Sock => _frontendReceiveDelegates,
            _ => throw new ArgumentException("connection group cannot be `All`"),
        };
        var eventName = eventMessage.Event;

        _logger.Debug($"event {eventName} from connection {id}");

        // Named handlers run first, then catch-all handlers. For event "x" with handlers under "x"
        // and "", both sets run; for an empty event name, only the catch-all set runs, and it runs
        // once.
        if (eventName != string.Empty && receiveDelegates.TryGetValue(eventName, out var eventHandlers))
        {
            foreach (var receiveDelegate in eventHandlers)
            {
                receiveDelegate.Invoke(sender, id, eventName, eventMessage);
            }
        }

        if (receiveDelegates.TryGetValue(string.Empty, out var catchAllHandlers))
        {
            foreach (var receiveDelegate in catchAllHandlers)
            {
                receiveDelegate.Invoke(sender, id, eventName, eventMessage);
            }
        }
    }

    public void RegisterReceiveDelegate(ConnectionGroup connectionGroup, string eventName, ReceiveDelegate receiveDelegate)
    {
        var receiveDelegates = connectionGroup switch
        {
            ConnectionGroup.Service or ConnectionGroup.Eventing or ConnectionGroup.External or ConnectionGroup.DEFAULT_GG => _serviceReceiveDelegates,
            ConnectionGroup.Frontend or ConnectionGroup.Sock => _frontendReceiveDelegates,
            _ => throw new ArgumentException("connection group cannot be `All`"),
        };

        // TryAdd keeps the first bag if two calls race, so the indexer then reads that same bag.
        // Registering one delegate twice adds it twice, and it then runs twice per message.
        receiveDelegates.TryAdd(eventName, new ConcurrentBag<ReceiveDelegate>());
        receiveDelegates[eventName].Add(receiveDelegate);
    }
}
