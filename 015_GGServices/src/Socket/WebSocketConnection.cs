using System.Net.WebSockets;
using System.Text;
using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Services.Socket;

/// <summary>
/// One open socket: a receive loop, started at construction, joins the frames of each text message
/// and raises ReceiveEvent with it; SendText writes one frame. The completion source is completed
/// when the socket closes or fails, which is what the code that accepted the socket waits for.
/// </summary>
public class WebSocketConnection : IWebSocketConnection
{
    private const int ReceiveBufferSize = 4096;

    private readonly IWebSocket _webSocket;
    private readonly TaskCompletionSource _taskCompletion;
    private readonly ILogger _logger;
    private readonly string _kind;
    private readonly CancellationTokenSource _cancellation = new();
    /// <summary>
    /// A websocket takes one send at a time; senders on other threads wait here.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private bool _disposed;

    public event EventHandler<string>? ReceiveEvent;

    public WebSocketConnection(IWebSocket webSocket, TaskCompletionSource taskCompletion, ILogger logger, bool external = false)
    {
        _webSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
        _taskCompletion = taskCompletion ?? throw new ArgumentNullException(nameof(taskCompletion));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _kind = external ? "external web socket" : "web socket";

        _ = Task.Run(ReceiveLoop);
    }

    private async Task ReceiveLoop()
    {
        var buffer = new byte[ReceiveBufferSize];
        using var message = new MemoryStream();

        try
        {
            while (_webSocket.State == WebSocketState.Open && !_cancellation.IsCancellationRequested)
            {
                var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellation.Token).ConfigureAwait(false);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                    break;
                }

                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }

                // Only text messages carry events; a binary message is dropped whole.
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    RaiseReceiveEvent(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                }

                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
            _logger.Debug($"{_kind} receive ended: {e.Message}");
        }
        finally
        {
            _taskCompletion.TrySetResult();
        }
    }

    private void RaiseReceiveEvent(string text)
    {
        try
        {
            ReceiveEvent?.Invoke(this, text);
        }
        catch (Exception e)
        {
            // A failing handler costs this message only; the connection keeps receiving.
            _logger.Error(e, $"{_kind} message handler failed");
        }
    }

    public void SendText(byte[] buffer, bool endOfMessage)
    {
        // A socket that is closing or closed takes nothing; the message is dropped for it alone.
        if (_disposed || _webSocket.State != WebSocketState.Open)
        {
            return;
        }

        _sendLock.Wait();
        try
        {
            _webSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, endOfMessage, CancellationToken.None).GetAwaiter().GetResult();
        }
        finally
        {
            _sendLock.Release();
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        if (disposing)
        {
            // The socket belongs to the code that accepted or connected it, which disposes it.
            _cancellation.Cancel();
            _taskCompletion.TrySetResult();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
