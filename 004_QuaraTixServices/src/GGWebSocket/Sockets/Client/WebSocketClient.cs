using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Services.GGWebSocket.Sockets.Models;

namespace QuaraTix.Services.GGWebSocket.Sockets.Client;

/// <summary>
/// Websocket client over <see cref="ClientWebSocket"/>. Connect returns at once; the outcome
/// arrives as OnOpen, or as OnError then OnClose. Each text frame received is raised as OnMessage;
/// the end of a connection, closed by either side or lost, is raised once as OnClose.
/// </summary>
public class WebSocketClient : IWebSocketClient, IDisposable
{
    private const ushort AbnormalClosure = 1006;
    private const int ReceiveBufferSize = 8192;

    private readonly Uri _uri;
    private readonly ILogger _logger;
    /// <summary>
    /// ClientWebSocket takes one send at a time.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    private ClientWebSocket? _socket;
    private bool _disposed;

    public event EventHandler? OnOpen;
    public event EventHandler<CloseEventArgs>? OnClose;
    public event EventHandler<ErrorEventArgs>? OnError;
    public event EventHandler<MessageEventArgs>? OnMessage;

    public WebSocketClient(Uri uri, ILogger logger)
    {
        _uri = uri ?? throw new ArgumentNullException(nameof(uri));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Connect()
    {
        // A closed ClientWebSocket cannot be opened again, so each connection gets its own.
        var socket = new ClientWebSocket();
        // GG's certificate is trusted through ServicePointManager (the start's TrustSteelSeriesCertificates), which ClientWebSocket does not read itself.
        socket.Options.RemoteCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback;
        _socket?.Dispose();
        _socket = socket;
        _ = Task.Run(() => RunAsync(socket));
    }

    public void Close()
    {
        var socket = _socket;
        if (socket is not { State: WebSocketState.Open })
        {
            return;
        }

        // The receive loop sees the server's answer to the close frame and raises OnClose.
        _ = Task.Run(async () =>
        {
            try
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Websocket close frame not sent");
            }
        });
    }

    public void Send(byte[] data, Action<bool>? onCompleted = null)
    {
        var socket = _socket;
        _ = Task.Run(async () =>
        {
            var sent = false;
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (socket is { State: WebSocketState.Open })
                {
                    await socket.SendAsync(data, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    sent = true;
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e.Message));
            }
            finally
            {
                _sendLock.Release();
            }

            onCompleted?.Invoke(sent);
        });
    }

    private async Task RunAsync(ClientWebSocket socket)
    {
        try
        {
            await socket.ConnectAsync(_uri, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            OnError?.Invoke(this, new ErrorEventArgs(e.Message));
            OnClose?.Invoke(this, new CloseEventArgs(AbnormalClosure));
            return;
        }

        OnOpen?.Invoke(this, EventArgs.Empty);

        ushort code = AbnormalClosure;
        var buffer = new byte[ReceiveBufferSize];
        using var message = new System.IO.MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty);
                    if (socket.State == WebSocketState.CloseReceived)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                    }
                    break;
                }

                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    OnMessage?.Invoke(this, new MessageEventArgs(text));
                }
            }
        }
        catch (Exception e)
        {
            // A lost connection, or one disposed while receiving.
            if (!_disposed)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e.Message));
            }
        }

        OnClose?.Invoke(this, new CloseEventArgs(code));
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _socket?.Dispose();
        _sendLock.Dispose();
        GC.SuppressFinalize(this);
    }
}
