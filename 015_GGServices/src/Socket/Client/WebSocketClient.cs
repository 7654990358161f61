/*
 * The client end of a websocket link pinned to one certificate. The constructor parses the PEM
 * and, unless a socket is injected, builds a ClientWebSocket whose validation callback accepts a
 * server certificate only if its raw bytes match. Connect blocks until connected, then creates a
 * WebSocketConnection through dependency injection and re-raises its ReceiveEvent as this class's
 * own. SendText goes through that connection, and Close sends a normal closure.
 */
using GG.Services.Socket.Adapters;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Services.Socket.Client;

public class WebSocketClient : IWebSocketClient
{
    private readonly IServiceProvider _services;
    private readonly ILogger _logger;
    private readonly Uri _uri;
    private readonly X509Certificate2 _certificate;
    private readonly TaskCompletionSource _taskCompletion;
    private readonly IConnectableWebSocket _webSocket;
    private IWebSocketConnection? _connection;
    private bool _disposed;

    public event EventHandler<string>? ReceiveEvent;

    public WebSocketClient(Uri uri,
        string certificatePem,
        TaskCompletionSource taskCompletion,
        IServiceProvider services,
        ILogger logger,
        IConnectableWebSocket? webSocket = null)
    {
        ArgumentNullException.ThrowIfNull(uri);
        ArgumentNullException.ThrowIfNull(certificatePem);
        ArgumentNullException.ThrowIfNull(taskCompletion);
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(logger);

        _uri = uri;
        _certificate = X509Certificate2.CreateFromPem(certificatePem);
        _taskCompletion = taskCompletion;
        _services = services;
        _logger = logger;

        _webSocket = webSocket ?? new ConnectableWebSocketAdapter(new ClientWebSocket
        {
            Options =
            {
                RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                {
                    // Only exact matches pass: no errors, or chain errors alone. A name mismatch,
                    // a missing certificate, or chain errors combined with another flag return
                    // false, and even accepted cases also need byte-equal certificate data.
                    if (sslPolicyErrors == SslPolicyErrors.None || sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                    {
                        // Verify the certificate
                        if (certificate != null && _certificate.RawData.AsSpan().SequenceEqual(certificate.GetRawCertData()))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
        });
    }

    public void Connect()
    {
        _logger.Debug($"connecting web socket client: uri: {_uri}");
        _webSocket.ConnectAsync(_uri, CancellationToken.None).Wait();
        // ActivatorUtilities resolves the remaining constructor parameters from _services. If the
        // connect fails, Wait throws an AggregateException first and no connection is created.
        _connection = ActivatorUtilities.CreateInstance<WebSocketConnection>(_services, _webSocket, _taskCompletion);
        _connection.ReceiveEvent += (sender, message) => {
            ReceiveEvent?.Invoke(sender, message);
        };
    }

    public void Close()
    {
        // Wait wraps failures in an AggregateException, so the second filter looks at the inner
        // exceptions; any other error propagates to the caller.
        try
        {
            _webSocket?.CloseAsync(
                WebSocketCloseStatus.NormalClosure,
                string.Empty,
                CancellationToken.None).Wait();
        }
        // The server might disconnect before the close response is sent back and an exception is thrown. Clients might get an `OperationCanceledException` or `WebSocketException` on Close().
        // https://learn.microsoft.com/en-us/dotnet/api/system.net.websockets.clientwebsocket.closeasync?view=net-7.0#remarks
        catch (WebSocketException e) when (e.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
        {}
        catch (AggregateException e) when (e.InnerExceptions.OfType<WebSocketException>().Any(e => e.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely))
        {}
    }

    public void SendText(byte[] buffer, bool endOfMessage)
    {
        // Before Connect succeeds, _connection is null and the send is silently skipped.
        _connection?.SendText(buffer, endOfMessage);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The socket is disposed before the connection that uses it.
                _webSocket?.Dispose();
                _connection?.Dispose();
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
