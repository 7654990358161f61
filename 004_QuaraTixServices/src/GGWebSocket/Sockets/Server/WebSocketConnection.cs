/*
 * Wraps one server-side WebSocket that is already open. The constructor starts a long-running loop
 * that reads frames until the peer sends a close frame or the read fails. However that loop ends,
 * it passes through OnClose, which echoes the close when needed and then completes the caller's
 * TaskCompletionSource. Outgoing text goes through SendText, which runs each send on the thread
 * pool and lets only one run at a time through a one-slot semaphore. Reads and sends share a
 * single cancellation source, so cancelling it in OnClose or Dispose stops both.
 */
using QuaraTix.Logging;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraTix.Services.GGWebSocket.Sockets.Server
{
    public class WebSocketConnection : IWebSocketConnection, IDisposable
    {
        /// <summary>
        /// Size in bytes of the receive buffer; incoming frames are read into it in chunks of at
        /// most this size, and their contents are never used.
        /// </summary>
        private const int ReadBufferDefaultSize = 4096;

        private readonly ILogger _logger;
        private readonly WebSocket _websocket;
        /// <summary>
        /// Completed by OnClose when the receive loop ends, so whoever supplied it can await the
        /// end of this connection.
        /// </summary>
        private readonly TaskCompletionSource<object> _taskCompletion;

        private readonly CancellationTokenSource _messageCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// One slot, because only one SendAsync may be outstanding on a WebSocket at a time;
        /// overlapping SendText calls wait here in turn.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private bool _disposed;

        public WebSocketConnection(WebSocket websocket, TaskCompletionSource<object> taskCompletion, ILogger logger)
        {
            _websocket = websocket ?? throw new ArgumentNullException(nameof(websocket));
            _taskCompletion = taskCompletion ?? throw new ArgumentNullException(nameof(taskCompletion));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The receive loop started below needs an open socket, so any other state is rejected
            // before it starts.
            if (_websocket.State != WebSocketState.Open)
            {
                throw new ArgumentException("Socket must be opened");
            }

            //Wait forever for commands
            Task.Factory.StartNew(HandleMessagesAsync, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// Returns at once and the send runs later, so the caller gets no result and failures are
        /// only logged; if the socket is no longer open the buffer is dropped. endOfMessage marks
        /// the buffer as the last fragment of the text message.
        /// </summary>
        public void SendText(byte[] buffer, bool endOfMessage)
        {
            try
            {
                Task.Run(async () =>
                {
                    await _sendLock.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        if (_websocket.State == WebSocketState.Open)
                        {
                            await _websocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, endOfMessage, _messageCancellationTokenSource.Token).ConfigureAwait(true);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        //Intentionally Empty
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Cannot send message on Sonar websocket");
                    }
                    finally
                    {
                        // Released in finally so that a failed or cancelled send does not block
                        // every later send.
                        _sendLock.Release();
                    }
                });
            }
            catch (AggregateException ex)
            {
                var exception = ex.InnerExceptions.FirstOrDefault();
                _logger.Error(exception, "Task exception, cannot send message on Sonar websocket");
            }
        }

        /// <summary>
        /// Discards every payload it reads and exits on a close frame, a WebSocketException or
        /// cancellation; in each case the finally block reports the close. If the first read fails,
        /// result is still null and OnClose gets a null status and description.
        /// </summary>
        async void HandleMessagesAsync()
        {
            WebSocketReceiveResult? result = null;
            var buffer = WebSocket.CreateServerBuffer(ReadBufferDefaultSize);

            try
            {
                while (true)
                {
                    result = await _websocket.ReceiveAsync(buffer, _messageCancellationTokenSource.Token).ConfigureAwait(false);

                    if (result.CloseStatus != null)
                    {
                        //Received close message
                        _logger.Information($"Closing web socket on client request: {result.CloseStatus}; Description: {result.CloseStatusDescription}");
                        break;
                    }
                }
            }
            catch (WebSocketException e)
            {
                _logger.Warning(e, "Fail to listen to web socket");
            }
            catch (OperationCanceledException)
            {
                //Intentionally Empty
            }
            finally
            {
                OnClose(result?.CloseStatus, result?.CloseStatusDescription);
            }
        }

        void OnClose(WebSocketCloseStatus? closeStatus, string? closeStatusDescription)
        {
            try
            {
                if (_websocket.State == WebSocketState.CloseReceived)
                {
                    // The close frame is echoed only when the peer started the close, using the
                    // peer's status or Empty if it gave none; this blocks until the echo is sent
                    // and then cancels pending reads and sends.
                    Task.Run(async () =>
                    {
                        await _websocket.CloseOutputAsync(closeStatus ?? WebSocketCloseStatus.Empty, closeStatusDescription, CancellationToken.None).ConfigureAwait(false);
                        _messageCancellationTokenSource.Cancel();
                    }).GetAwaiter().GetResult();
                }
            }
            finally
            {
                // Runs in finally so the owner is signalled even if echoing the close throws;
                // TrySetResult makes a second completion harmless.
                _taskCompletion.TrySetResult(null!);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    if (!_messageCancellationTokenSource.IsCancellationRequested)
                    {
                        // Cancelling stops any pending ReceiveAsync or SendAsync; the check skips
                        // a second Cancel when OnClose has already done it.
                        _messageCancellationTokenSource.Cancel();
                    }
                    _messageCancellationTokenSource.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
