/*
 * Tests GGWebSocketService, running over a real WebSocketClient, against a loopback ASP.NET server
 * that plays GG. The server sends an authentication request to each connection it accepts, records
 * the JSON messages clients send, and lets a test push an event or abort the connection. Each test
 * gets a fresh EngineServices built from the shared GGStandIns fixture and a fresh server, and
 * Dispose tears both down. The tests cover the token reply, dispatch to handlers, reconnecting
 * after a drop, and failing when nothing listens.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Models.Exceptions;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.GGWebSocket.Sockets.Client;

namespace QuaraTix.Tests;

/// <summary>
/// The GG websocket service over its websocket client, against a loopback websocket server playing GG.
/// </summary>
public sealed class GGWebSocketTests(GGStandIns gg) : IClassFixture<GGStandIns>, IDisposable
{
    /// <summary>
    /// Serilog's Logger.None discards every event, so the services under test log nowhere.
    /// </summary>
    private static readonly Logging.ILogger Logger = new Logging.Logger(Serilog.Core.Logger.None);
    /// <summary>
    /// The host is built from the fixture, so the configuration service it hands out carries
    /// gg.Token, which the authentication assertion compares against.
    /// </summary>
    private readonly EngineServices _host = new(gg);
    private readonly GGSocketServer _gg = new();

    [Fact]
    public void Connect_answers_the_authentication_request_dispatches_a_GG_event_to_its_handler_and_sends_queued_events()
    {
        using var service = NewService();
        var received = new BlockingCollection<Dictionary<string, string>>();
        service.RegisterEvent<Dictionary<string, string>>("EVENT_SUB_APP_READY", received.Add);
        // A second handler for the same event throws, and the test passes only if the first
        // handler's data still reaches received.
        service.RegisterEvent<Dictionary<string, string>>("EVENT_SUB_APP_READY", _ => throw new InvalidOperationException("a second handler"));

        service.Connect();
        // An event with no handler is pushed first, so the next event is dispatched only if
        // unknown names do not stop the read loop.
        _gg.Push("EVENT_UNKNOWN", new { });
        _gg.Push("EVENT_SUB_APP_READY", new { subAppName = "engine" });
        service.SendEvent("EVENT_SONAR_STATUS", new { isEnabled = true });

        // Dispatch happens off the test thread, so the take waits up to five seconds.
        Assert.True(received.TryTake(out var data, TimeSpan.FromSeconds(5)));
        Assert.Equal("engine", data["subAppName"]);
        // The token reply answers the EVENT_SOCKET_AUTHENTICATION_REQUESTED message that the
        // server sends on accept.
        Assert.Equal(gg.Token, (string?)_gg.WaitFor("EVENT_SOCKET_AUTHENTICATION_TOKEN")?["Token"]);
        Assert.True((bool?)_gg.WaitFor("EVENT_SONAR_STATUS")?["isEnabled"]);
    }

    [Fact]
    public void A_connection_lost_is_reopened_and_keeps_dispatching_but_Disconnect_closes_for_good()
    {
        using var service = NewService();
        var received = new BlockingCollection<JObject>();
        service.RegisterEvent<JObject>("EVENT_USER_LOGGED_IN", received.Add);
        service.Connect();
        Assert.True(SpinWait.SpinUntil(() => _gg.Connections == 1, TimeSpan.FromSeconds(5)));

        // Abort drops the socket without a close handshake, so the client sees a lost connection
        // and should open a second one.
        _gg.Drop();
        Assert.True(SpinWait.SpinUntil(() => _gg.Connections == 2 && _gg.IsOpen, TimeSpan.FromSeconds(10)));
        _gg.Push("EVENT_USER_LOGGED_IN", new { uuid = Guid.Empty });
        Assert.True(received.TryTake(out _, TimeSpan.FromSeconds(5)));

        service.Disconnect();
        Assert.True(SpinWait.SpinUntil(() => !_gg.IsOpen, TimeSpan.FromSeconds(5)));
        Thread.Sleep(300);
        // After Disconnect and a 300 ms pause, the count still stands at 2, which shows that no
        // further reconnect was made.
        Assert.Equal(2, _gg.Connections);
    }

    [Fact]
    public void Connect_throws_once_GG_cannot_be_reached()
    {
        using var closed = new GGSocketServer();
        var endpoint = closed.Endpoint;
        // The server is stopped after its endpoint is read, leaving a websocket address with no
        // listener behind it.
        closed.Dispose();
        using var service = new GGWebSocketService(Logger, new WebSocketClient(endpoint, Logger), _host.Get<IApplicationConfigurationService>());

        Assert.Throws<WebSocketConnectionException>(service.Connect);
    }

    public void Dispose()
    {
        _gg.Dispose();
        _host.Dispose();
    }

    private GGWebSocketService NewService() =>
        new(Logger, new WebSocketClient(_gg.Endpoint, Logger), _host.Get<IApplicationConfigurationService>());

    /// <summary>
    /// Plays GG's event websocket: asks each client for its token, records what clients send, and
    /// lets the test push an event or drop the connection.
    /// </summary>
    private sealed class GGSocketServer : IDisposable
    {
        private readonly LoopbackServer _server;
        private readonly ConcurrentQueue<JObject> _received = new();
        private WebSocket? _socket;
        private int _connections;

        public GGSocketServer() => _server = new LoopbackServer(app => app.Map("/ws", Accept));

        /// <summary>
        /// The path matches the "/ws" route mapped in the constructor.
        /// </summary>
        public Uri Endpoint => new($"ws://{_server.Address.Authority}/ws");

        /// <summary>
        /// _connections is incremented on server threads, so it is read with Volatile.Read.
        /// </summary>
        public int Connections => Volatile.Read(ref _connections);

        /// <summary>
        /// _socket always holds the most recently accepted socket, so Push, Drop and IsOpen act on
        /// the newest connection.
        /// </summary>
        public bool IsOpen => _socket?.State == WebSocketState.Open;

        public void Push(string name, object data) =>
            Send(_socket!, JsonConvert.SerializeObject(new { @event = name, data })).GetAwaiter().GetResult();

        public void Drop() => _socket!.Abort();

        public JToken? WaitFor(string name)
        {
            JObject? found = null;
            // The test polls the received messages for up to five seconds and takes the first one
            // whose "event" matches; messages are never removed, so repeated waits for the same
            // name return the same message.
            Assert.True(SpinWait.SpinUntil(() => (found = _received.FirstOrDefault(e => (string?)e["event"] == name)) != null, TimeSpan.FromSeconds(5)), $"{name} was not received");
            return found!["data"];
        }

        public void Dispose() => _server.Dispose();

        private async Task Accept(HttpContext context)
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            _socket = socket;
            Interlocked.Increment(ref _connections);
            // The server speaks first, asking for the token before it reads anything.
            await Send(socket, """{"event":"EVENT_SOCKET_AUTHENTICATION_REQUESTED","data":{}}""");
            // Each receive is parsed as one whole JSON message, so every client message must
            // arrive in a single read of at most 8192 bytes.
            var buffer = new byte[8192];
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame from the client is answered with a normal closure, ending
                        // this connection's handler.
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        return;
                    }

                    _received.Enqueue(JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count)));
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
                // Dropped by the test, or the server is stopping.
            }
        }

        private static Task Send(WebSocket socket, string text) =>
            socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
    }
}
