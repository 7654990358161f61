/*
 * Tests WebSocketConnectionManager without HTTP. Connect builds a loopback TCP pair, adds the
 * accepted end to the manager as a server-side websocket under a group, and returns the client end
 * along with a task that the connection completes when it closes. Messages are sent split over two
 * frames, so the manager must join the frames before parsing. The tests cover receive delegates,
 * sending by group, and forwarding from an external manager to a main one.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using GG.Models.WebSocket;
using GG.Services.Socket;
using GG.Services.Socket.Adapters;
using GG.Services.Socket.Server;

namespace GG.Tests;

public class WebSocketTests
{
    private static readonly SteelSeries.GG.Logging.ILogger s_logger = new SteelSeries.GG.Logging.Logger(Serilog.Core.Logger.None);
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// A websocket whose server end is added to the manager as GG's endpoints add theirs; the
    /// client end is returned.
    /// </summary>
    private static async Task<(WebSocket Client, Task Closed)> Connect(WebSocketConnectionManager manager, Guid id, ConnectionGroup group)
    {
        // Port 0 picks a free port. Disposing the listener on return does not close the connection
        // already accepted.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = await listener.AcceptTcpClientAsync();

        var closed = new TaskCompletionSource();
        // CreateFromStream skips the HTTP upgrade, so both ends speak websocket frames directly.
        // An infinite keep-alive interval means no ping frames are sent.
        var serverSocket = WebSocket.CreateFromStream(server.GetStream(), isServer: true, null, Timeout.InfiniteTimeSpan);
        // The closed source is handed to the connection. A test awaits its task after the client
        // closes its output.
        manager.AddConnection(id, new WebSocketConnection(new WebSocketAdapter(serverSocket), closed, s_logger), group);
        return (WebSocket.CreateFromStream(client.GetStream(), isServer: false, null, Timeout.InfiniteTimeSpan), closed.Task);
    }

    private static async Task SendInTwoFrames(WebSocket socket, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        // The first five bytes, such as {"eve, go in a non-final frame, and the rest goes in the
        // final frame.
        await socket.SendAsync(bytes.AsMemory(0, 5), WebSocketMessageType.Text, false, default);
        await socket.SendAsync(bytes.AsMemory(5), WebSocketMessageType.Text, true, default);
    }

    [Fact]
    public async Task A_received_event_reaches_its_delegate_and_a_message_reaches_only_its_group()
    {
        var manager = new WebSocketConnectionManager(s_logger);
        var received = new TaskCompletionSource<(Guid Id, WebSocketEvent Message)>();
        // The delegate is registered for the Service group, yet the sending connection is added
        // under Eventing, and it still receives the event along with the sender's id.
        manager.RegisterReceiveDelegate(ConnectionGroup.Service, "EVENT_PING", (_, id, _, message) => received.TrySetResult((id, message)));
        var serviceId = Guid.NewGuid();
        var (service, serviceClosed) = await Connect(manager, serviceId, ConnectionGroup.Eventing);
        var (frontend, _) = await Connect(manager, Guid.NewGuid(), ConnectionGroup.Sock);

        await SendInTwoFrames(service, """{"event":"EVENT_PING","data":{"n":1}}""");
        var (fromId, message) = await received.Task.WaitAsync(s_timeout);
        Assert.Equal(serviceId, fromId);
        Assert.Equal("EVENT_PING", message.Event);

        // Frontend and Service messages are sent one after the other. Each must reach only its own
        // connection.
        manager.SendMessage(new WebSocketEvent { Event = "EVENT_FOR_FRONTEND" }, ConnectionGroup.Frontend);
        manager.SendMessage(new WebSocketEvent { Event = "EVENT_FOR_SERVICES" }, ConnectionGroup.Service);
        var buffer = new byte[1024];
        // The Service message reaches the Eventing connection, and the Frontend message below
        // reaches the Sock connection. A 1024-byte buffer holds each of these small messages in
        // one receive.
        var result = await service.ReceiveAsync(buffer, default).WaitAsync(s_timeout);
        Assert.Equal("EVENT_FOR_SERVICES", JsonDocument.Parse(buffer.AsMemory(0, result.Count)).RootElement.GetProperty("event").GetString());
        result = await frontend.ReceiveAsync(buffer, default).WaitAsync(s_timeout);
        Assert.Equal("EVENT_FOR_FRONTEND", JsonDocument.Parse(buffer.AsMemory(0, result.Count)).RootElement.GetProperty("event").GetString());

        // Closing the client's output sends a close frame, and the server end must then complete
        // the closed task.
        await service.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
        await serviceClosed.WaitAsync(s_timeout);
    }

    [Fact]
    public async Task An_event_from_the_external_socket_is_forwarded_to_GGs_service_delegates()
    {
        // Joined as GG's start joins its two managers.
        var main = new WebSocketConnectionManager(s_logger);
        var external = new WebSocketConnectionManager(s_logger);
        // Registered with an empty event name, and this test relies on it still receiving
        // EVENT_FROM_OUTSIDE. The delegate hands every message to the main manager as coming from
        // the DEFAULT_GG group.
        external.RegisterReceiveDelegate(ConnectionGroup.DEFAULT_GG, string.Empty, (_, id, _, message) => main.ForwardMessage(id, ConnectionGroup.DEFAULT_GG, message));
        var received = new TaskCompletionSource<string>();
        // The main manager's Service delegate must receive the forwarded event by name.
        main.RegisterReceiveDelegate(ConnectionGroup.Service, "EVENT_FROM_OUTSIDE", (_, _, eventName, _) => received.TrySetResult(eventName));

        var (client, _) = await Connect(external, Guid.NewGuid(), ConnectionGroup.External);
        await SendInTwoFrames(client, """{"event":"EVENT_FROM_OUTSIDE","data":null}""");

        Assert.Equal("EVENT_FROM_OUTSIDE", await received.Task.WaitAsync(s_timeout));
    }
}
