// Stand-in for the old GG program: its event websocket. Each message is JSON {"event": NAME, "data": ...}.
// On connecting, a client is sent EVENT_SOCKET_AUTHENTICATION_REQUESTED and must answer
// EVENT_SOCKET_AUTHENTICATION_TOKEN with data {"token": T}. A matching token makes it authenticated, and only
// authenticated clients get GG's events; a wrong token closes the socket (1008, "invalid token"). Other events
// a client sends are printed. Stopping the program sends EVENT_SHUTDOWN to every client and closes them.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OldGG;

public sealed class EventSocket(string token)
{
    public const string AuthenticationRequested = "EVENT_SOCKET_AUTHENTICATION_REQUESTED";
    public const string AuthenticationToken = "EVENT_SOCKET_AUTHENTICATION_TOKEN";
    public const string ShutdownEvent = "EVENT_SHUTDOWN";

    private readonly ConcurrentDictionary<int, Client> _clients = new();
    private readonly CancellationTokenSource _stopping = new();
    private int _lastId;

    private sealed class Client(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;
        public SemaphoreSlim SendLock { get; } = new(1, 1);
        public bool Authenticated { get; set; }
    }

    public async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _stopping.Token);
        var id = Interlocked.Increment(ref _lastId);
        var client = new Client(socket);
        _clients[id] = client;
        try
        {
            await Send(client, Message(AuthenticationRequested, new JsonObject()));
            while (await Receive(socket, cancel.Token) is { } text)
            {
                var message = Parse(text);
                var name = Routes.Str(Routes.Get(message, "event"));
                if (name == AuthenticationToken)
                {
                    if (Routes.Str(Routes.Get(Routes.Get(message, "data") as JsonObject, "token")) != token)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "invalid token", cancel.Token);
                        break;
                    }

                    client.Authenticated = true;
                    Console.WriteLine($"OldGG websocket client {id} authenticated");
                }
                else if (client.Authenticated && name != null)
                {
                    Console.WriteLine($"OldGG websocket client {id} sent {name}: {Routes.Get(message, "data")?.ToJsonString(Routes.JsonOptions)}");
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
            // The client went away or the program is stopping.
        }
        finally
        {
            _clients.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Sends the event to every authenticated client and returns how many got it.
    /// </summary>
    public async Task<int> Broadcast(string name, JsonNode? data)
    {
        var text = Message(name, data);
        var sent = 0;
        foreach (var client in _clients.Values.Where(c => c.Authenticated))
        {
            try
            {
                await Send(client, text);
                sent++;
            }
            catch (WebSocketException)
            {
                // A client that went away misses the event.
            }
        }

        return sent;
    }

    public async Task Shutdown()
    {
        await Broadcast(ShutdownEvent, new JsonObject());
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        foreach (var client in _clients.Values)
        {
            try
            {
                await client.Socket.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "shutdown", timeout.Token);
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
            }
        }

        // Clients that answer the close end by themselves, which lets the last frames reach them; the rest are cut.
        while (!_clients.IsEmpty && !timeout.IsCancellationRequested)
        {
            await Task.Delay(20);
        }

        _stopping.Cancel();
    }

    private static string Message(string name, JsonNode? data) =>
        new JsonObject { ["event"] = name, ["data"] = data?.DeepClone() }.ToJsonString(Routes.JsonOptions);

    private static JsonObject? Parse(string text)
    {
        try
        {
            return JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static async Task Send(Client client, string text)
    {
        await client.SendLock.WaitAsync();
        try
        {
            if (client.Socket.State == WebSocketState.Open)
            {
                await client.Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }
        finally
        {
            client.SendLock.Release();
        }
    }

    /// <summary>
    /// Reads one whole text message; null once the client closes.
    /// </summary>
    private static async Task<string?> Receive(WebSocket socket, CancellationToken cancel)
    {
        var buffer = new byte[4096];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, cancel);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancel);
                }

                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}
