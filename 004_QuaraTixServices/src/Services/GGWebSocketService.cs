/*
 * Keeps one websocket connection to the GG endpoint, queues outgoing events and hands incoming
 * JSON events to callbacks registered by name and id. Connect blocks while ConnectAsync runs up to
 * five connect attempts under a ten-second timeout. The client's Open and Close events change
 * _status, and the attempt loop polls it. A close after a successful connection starts a
 * background ReconnectAsync loop, which runs until connected or until _connectionTokenSource is
 * cancelled. SendEvent only enqueues; a 15 ms timer started in the constructor sends one queued
 * event per tick while connected.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Authentication;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Socket;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Client;
using QuaraTix.Services.Sockets.Models;
using System.Text;
using System.Timers;
using ErrorEventArgs = QuaraTix.Services.Sockets.Models.ErrorEventArgs;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// _events is guarded by locking the dictionary itself, and _pendingEvents by _messageListLock.
    /// </summary>
    public class GGWebSocketService : IGGWebSocketService
    {
        #region Constantes

        /// <summary>
        /// MaxConnectRetry limits attempts inside one ConnectAsync call. MaxReconnectRetry counts
        /// failed ConnectAsync calls before ReconnectAsync pauses for ReconnectRetryDelayMs.
        /// </summary>
        private const int MaxConnectRetry = 5;
        private const int MaxReconnectRetry = 2;
        /// <summary>
        /// Once the queue holds more than this many events, the oldest is dropped.
        /// </summary>
        private const int MaxQueueSize = 150;
        /// <summary>
        /// Period of the send timer; each tick sends at most one queued event.
        /// </summary>
        private const int EventQueueCheckMs = 15;
        private const int ReconnectRetryDelayMs = 2000;
        /// <summary>
        /// Polling period while a single connect attempt waits for the Open or Close event.
        /// </summary>
        private const int ConnectionWaitPeriodMs = 50;
        /// <summary>
        /// The first name is the incoming request that triggers OnAuthRequested, the second names
        /// the reply, and the third is the handler id under which this service registers itself.
        /// </summary>
        private const string EventSocketAuthenticationRequested = "EVENT_SOCKET_AUTHENTICATION_REQUESTED";
        private const string EventSocketAuthenticationToken = "EVENT_SOCKET_AUTHENTICATION_TOKEN";
        private const string EventSocketAuthenticationRequestedId = "QuaraTix.GGWebsocketService.AuthRequested";

        #endregion

        #region Enum

        /// <summary>
        /// None is the default value before any Connect. Closing is set only by Disconnect, so the
        /// Close event that follows is not handled as an unexpected drop.
        /// </summary>
        internal enum ConnectionStatus
        {
            None = 0,
            Connecting = 1,
            Connected = 2,
            Closing = 3,
            Closed = 4
        }

        #endregion

        #region Fields

        private readonly ILogger _logger;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly IWebSocketClient _webSocketClient;
        /// <summary>
        /// Bounds the whole attempt loop in ConnectAsync, not each attempt.
        /// </summary>
        private readonly double _connectTimeoutSec = 10;
        /// <summary>
        /// The connect loop reads this value, and the client callbacks, Connect, Disconnect and the
        /// reconnect task write it.
        /// </summary>
        private ConnectionStatus _status;
        private readonly object _messageListLock = new();
        /// <summary>
        /// Lives as long as the object and only gates OnTimedEvent; Dispose cancels it.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new();
        /// <summary>
        /// Maps an event name to its handlers, in registration order, each with a distinct id.
        /// </summary>
        private readonly Dictionary<string, IList<WebSocketEventHandler>> _events = new();
        private readonly Queue<WebSocketEvent> _pendingEvents = new();
        private readonly System.Timers.Timer _timer = new();
        private readonly TimeSpan _nextCheckDelay = TimeSpan.FromMilliseconds(EventQueueCheckMs);
        /// <summary>
        /// Replaced on every Connect and shared by ConnectAsync and the reconnect loop. Disconnect,
        /// Dispose and the next Connect cancel it.
        /// </summary>
        private CancellationTokenSource _connectionTokenSource;

        #endregion

        #region Constructor, Destructor

        public GGWebSocketService(ILogger logger, IWebSocketClient webSocketClient, IApplicationConfigurationService applicationConfigurationService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _webSocketClient = webSocketClient ?? throw new ArgumentNullException(nameof(webSocketClient));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            // Subscribes to the client's events and starts the send timer at construction, so
            // queued events go out as soon as any connection is open.
            RegisterHandlers();

            // Give a callback for request
            RegisterEvent(EventSocketAuthenticationRequested, EventSocketAuthenticationRequestedId, OnAuthRequested);
        }

        /////
        ///// Dispose
        /////
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _logger.Debug("Disposing of the GG websocket and events");
            // The auth handler is removed first, so no token reply is queued during shutdown.
            UnregisterEvent(EventSocketAuthenticationRequested, EventSocketAuthenticationRequestedId);
            // Disconnect runs before the timer's token is cancelled: it sets Closing, so the
            // resulting Close event does not start a reconnect.
            Disconnect();
            // Once cancelled, timer ticks that are still in flight return without sending.
            _tokenSource.Cancel();
            _tokenSource.Dispose();
            // Disconnect already cancelled this source, so Cancel here has no further effect; the
            // source is then disposed.
            if (_connectionTokenSource != null)
            {
                _connectionTokenSource.Cancel();
                _connectionTokenSource.Dispose();
            }
            UnregisterHandlers();
            _timer.Dispose();
            _events.Clear();
        }

        #endregion

        #region IGGWebSocketService implementation

        /// <summary>
        /// Returns at once when already connected. Otherwise blocks the caller until ConnectAsync
        /// ends, which takes about ten seconds at most plus the time the attempt loop needs to see
        /// cancellation.
        /// </summary>
        public void Connect()
        {
            using (_logger.TimeAnalysis())
            {
                if (_status == ConnectionStatus.Connected)
                {
                    return;
                }

                // stop any connect or reconnect loop still running on the previous token
                _connectionTokenSource?.Cancel();
                // fresh token to cancel connection logic if needed (stop websocket and dispose)
                _connectionTokenSource = new CancellationTokenSource();
                // Set before the task starts, so the status reads Connecting for the whole
                // blocking wait.
                _status = ConnectionStatus.Connecting;

                try
                {
                    // Wait wraps any exception from ConnectAsync in an AggregateException. The
                    // catch below rethrows its first inner exception, which is normally a
                    // WebSocketConnectionException.
                    Task.Run(async () =>
                     await ConnectAsync(_connectionTokenSource.Token).ConfigureAwait(true))
                   .Wait();
                }
                catch (AggregateException ex)
                {
                    throw ex.InnerExceptions.FirstOrDefault();
                }

                // Reached only when ConnectAsync returned normally; the status is checked again at
                // this moment.
                if (_status != ConnectionStatus.Connected)
                {
                    throw new WebSocketConnectionException("Websocket connection fails and reach max retry count");
                }
            }
        }

        public void Disconnect()
        {
            using (_logger.TimeAnalysis())
            {
                // Cancelled in every status, and before Close, so a running reconnect loop sees
                // cancellation even between attempts, and no automatic reconnect follows.
                _connectionTokenSource?.Cancel();
                if (_status is ConnectionStatus.Connecting or ConnectionStatus.Connected)
                {
                    // Because Closing is set before Close, OnWebSocketClose sees a status other
                    // than Connected and does not call Reconnect. From Connecting, it also ends
                    // the polling loop in ConnectionTaskAsync.
                    _status = ConnectionStatus.Closing;
                    _webSocketClient.Close();
                    _logger.Debug("Websocket close pending");
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when this id is already registered under eventName.
        /// The same id may be used under other event names.
        /// </summary>
        public bool RegisterEvent(string eventName, string id, WebSocketEventHandler.WebSocketCallbackFunc callback)
        {
            using (_logger.TimeAnalysis())
            lock (_events)
            {
                if (_events.TryGetValue(eventName, out IList<WebSocketEventHandler> eventList))
                {
                    if (eventList.FirstOrDefault(i => i.Id == id) != null)
                    {
                        return false;
                    }

                    eventList.Add(new WebSocketEventHandler(id, callback));
                    _events[eventName] = eventList;
                    return true;
                }

                List<WebSocketEventHandler> eventCallbackList = new()
                {
                    new WebSocketEventHandler(id, callback)
                };
                _events.Add(eventName, eventCallbackList);
                return true;
            }
        }

        /// <summary>
        /// Does nothing for an unknown name or id. Removing the emptied list leaves the name
        /// absent, so HandleDataEvent finds no handlers for it.
        /// </summary>
        public void UnregisterEvent(string eventName, string id)
        {
            using (_logger.TimeAnalysis())
            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out IList<WebSocketEventHandler> eventList))
                {
                    return;
                }

                WebSocketEventHandler eventToRemove = eventList.FirstOrDefault(i => i.Id == id);
                if (eventToRemove != null)
                {
                    eventList.Remove(eventToRemove);
                }

                if (eventList.Count == 0)
                {
                    _events.Remove(eventName);
                }
            }
        }

        /// <summary>
        /// Only queues the event; the timer sends it on a later tick while Connected. Events sent
        /// before Connect wait in the queue, up to 150 of them.
        /// </summary>
        public void SendEvent(string eventName, object data)
        {
            using (_logger.TimeAnalysis())
            {
                WebSocketEvent socketEvent = new()
                {
                    Event = eventName,
                    Data = data
                };

                try
                {
                    AddMessageToQueue(socketEvent);
                }
                catch (Exception e)
                {
                    _logger.Warning(e, "Unable to send websocket message, add to queue");
                }
            }
        }

        public void RegisterEvents(List<GGWebSocketEvent> events)
        {
            using (_logger.TimeAnalysis())
            {
                // A null list throws here, before the try, so no rollback runs.
                ArgumentNullException.ThrowIfNull(events);

                List<GGWebSocketEvent> registeredEvents = new();
                bool rollback = false;
                try
                {
                    foreach (GGWebSocketEvent evt in events)
                    {
                        // All or nothing. For [A, B, C] with B's id already registered under B's
                        // name, A is added, B throws, C is never tried, and the finally block
                        // unregisters only A before the exception propagates.
                        if (false == RegisterEvent(evt.EventName, evt.CallbackID, evt.Callback))
                        {
                            throw new InvalidOperationException("Registration name conflict: " + evt.CallbackID);
                        }
                        registeredEvents.Add(evt);
                    }
                }
                catch (Exception)
                {
                    rollback = true;
                    throw;
                }
                finally
                {
                    if (rollback)
                    {
                        UnregisterEvents(registeredEvents);
                    }
                }
            }
        }

        /// <summary>
        /// Entries that are not registered are skipped silently by UnregisterEvent.
        /// </summary>
        public void UnregisterEvents(List<GGWebSocketEvent> events)
        {
            using (_logger.TimeAnalysis())
            {
                ArgumentNullException.ThrowIfNull(events);
                foreach (GGWebSocketEvent evt in events)
                {
                    UnregisterEvent(evt.EventName, evt.CallbackID);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shares its lock with OnTimedEvent. Example: with 150 queued, the enqueue makes 151,
        /// which is more than 150, so the oldest is dequeued and the count returns to 150.
        /// </summary>
        private void AddMessageToQueue(WebSocketEvent socketEvent)
        {
            lock (_messageListLock)
            {
                // drop the oldest message when the queue is full to avoid memory exhaustion
                _pendingEvents.Enqueue(socketEvent);
                if (_pendingEvents.Count > MaxQueueSize)
                {
                    _pendingEvents.Dequeue();
                }
            }
        }

        /// <summary>
        /// Called from OnWebSocketClose right after it set Closed. Proceeds only when the
        /// connection token is not cancelled.
        /// </summary>
        private void Reconnect()
        {
            if (_connectionTokenSource.IsCancellationRequested == false && _status == ConnectionStatus.Closed)
            {
                _logger.Debug("The GG websocket has been closed unexpectedly, trying to re-initiate connection");
                // Set synchronously before the task starts. Any Close event during the reconnect
                // attempts then finds Connecting, so no second reconnect loop is started.
                _status = ConnectionStatus.Connecting;

                Task.Run(async () =>
                {
                    try
                    {
                        await ReconnectAsync(_connectionTokenSource.Token).ConfigureAwait(true);
                    }
                    catch (TaskCanceledException)
                    {
                        // Comes from the retry delay in ReconnectAsync when Disconnect, Dispose or
                        // a new Connect cancels the token.
                        _logger.Debug("Connection cancellation has been requested, shutdown is ongoing, stop reconnection attempt properly.");
                    }
                    catch (Exception ex)
                    {
                        // Leaves the status Closed rather than Connecting. The error is only
                        // logged, because nothing awaits this task.
                        _status = ConnectionStatus.Closed;
                        _logger.Error(ex, "Unexpected error on WebSocket reconnection");
                    }
                });
            }
        }

        /// <summary>
        /// Parses the message, copies the handler list for its event name, and runs each handler on
        /// its own pool task. Every error is logged and none is thrown back to the client.
        /// </summary>
        private void HandleDataEvent(string webSocketData)
        {
            WebSocketEvent jsonData;
            try
            {
                // A message whose result is null, or whose Event is missing, fails at the lookup
                // below and ends in the last catch.
                jsonData = JsonConvert.DeserializeObject<WebSocketEvent>(webSocketData);

                IList<WebSocketEventHandler> eventList = null;
                lock (_events)
                {
                    if (_events.TryGetValue(jsonData.Event, out IList<WebSocketEventHandler> registered))
                    {
                        // The copy lets callbacks run outside the lock, and stops registrations
                        // made during dispatch from changing the loop.
                        eventList = registered.ToList();
                    }
                }
                if (eventList != null)
                {
                    _logger.Debug($"Received a websocket message of event type {jsonData.Event} on the GG websocket");

                    foreach (WebSocketEventHandler handler in eventList)
                    {
                        // Handlers for one message may run concurrently and in any order. A
                        // throwing handler is logged inside its own task and does not affect the
                        // others.
                        Task.Run(() =>
                        {
                            try
                            {
                                // The data should be JObject type
                                handler.Callback(jsonData.Data);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Error on GGWebSocketService callback");
                            }
                        });
                    }
                }
            }
            catch (JsonException ex)
            {
                _logger.Error(ex, "Deserialize error on a GG websocket event");
            }
            catch (AggregateException ex)
            {
                Exception e = ex.InnerExceptions.FirstOrDefault();
                _logger.Error(e, "Thread error on a GG websocket event");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unknown error on Websocket message handling");
            }
        }

        #endregion

        #region onWebsocket Event Handlers

        private void OnWebSocketMessage(object sender, MessageEventArgs e)
        {
            HandleDataEvent(e.Data);
        }

        /// <summary>
        /// Setting Connected ends the poll in ConnectionTaskAsync and lets the timer start sending.
        /// </summary>
        private void OnWebSocketOpen(object sender, EventArgs e)
        {
            _logger.Debug("Successfully connected to GG websocket");
            _status = ConnectionStatus.Connected;
        }

        /// <summary>
        /// Only logged; state changes come from the Close event.
        /// </summary>
        private void OnWebSocketError(object sender, ErrorEventArgs e)
        {
            _logger.Warning("Error in the GG websocket: " + e.Message);
        }

        private void OnWebSocketClose(object sender, CloseEventArgs e)
        {
            // The previous status is captured before it is overwritten. Only a close from
            // Connected calls Reconnect. A close from Connecting just ends that attempt's poll,
            // and a close from Closing ends the session.
            ConnectionStatus status = _status;

            _status = ConnectionStatus.Closed;

            // Re-open if it was connected
            if (status == ConnectionStatus.Connected)
            {
                _logger.Warning("The GG websocket has been closed with code: " + e.Code.ToString());
                Reconnect();
            }
        }

        private void RegisterHandlers()
        {
            _webSocketClient.OnMessage += OnWebSocketMessage;
            _webSocketClient.OnOpen += OnWebSocketOpen;
            _webSocketClient.OnError += OnWebSocketError;
            _webSocketClient.OnClose += OnWebSocketClose;

            // The timer runs for the object's lifetime. Ticks do nothing unless the service is
            // connected and has queued events.
            _timer.Interval = _nextCheckDelay.TotalMilliseconds;
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
        }

        private void UnregisterHandlers()
        {
            _webSocketClient.OnClose -= OnWebSocketClose;
            _webSocketClient.OnError -= OnWebSocketError;
            _webSocketClient.OnOpen -= OnWebSocketOpen;
            _webSocketClient.OnMessage -= OnWebSocketMessage;
            _timer.Elapsed -= OnTimedEvent;
        }

        #endregion

        #region Connection/Reconnection logic ( Async )

        /// <summary>
        /// Races the attempt loop against a ten-second delay, cancels the loop if the delay wins,
        /// and turns every failure into a WebSocketConnectionException.
        /// </summary>
        private async Task ConnectAsync(CancellationToken ct)
        {
            try
            {
                // Whichever finishes first wins: with ten seconds and five attempts, a timeout
                // cancels the connection attempt loop and waits for it to end.
                using var attemptSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
                Task connectionTask = ConnectionTaskAsync(attemptSource.Token);
                // The delay also honours ct, so cancelling the outer token ends the wait early;
                // the status check below then throws.
                var retTask = await Task.WhenAny(connectionTask, Task.Delay(TimeSpan.FromSeconds(_connectTimeoutSec), ct)).ConfigureAwait(true);
                if (retTask != connectionTask)
                {
                    attemptSource.Cancel();
                    // WhenAny on a single task returns once that task completes and never throws,
                    // so a cancelled attempt loop is absorbed here.
                    await Task.WhenAny(connectionTask).ConfigureAwait(true);
                }
                // A faulted attempt loop throws its AggregateException, which the catch below
                // wraps.
                if (retTask.IsFaulted)
                {
                    throw retTask.Exception;
                }

                // Covers exhausted attempts, timeout and cancellation alike.
                if (_status != ConnectionStatus.Connected)
                {
                    throw new WebSocketConnectionException("Websocket connection reach max attempt or timeout");
                }
            }
            catch (AggregateException ex)
            {
                Exception e = ex.InnerExceptions.FirstOrDefault();
                throw new WebSocketConnectionException("Websocket connection fails on task launch", e);
            }
            finally
            {
                // in case of cancellation/exception, mark the connection as closed if not connected
                if (_status != ConnectionStatus.Connected)
                {
                    _status = ConnectionStatus.Closed;
                }
            }
        }

        /// <summary>
        /// Each attempt sets Connecting, asks the client to connect, then polls every 50 ms until
        /// Open sets Connected or Close sets Closed. Closed moves on to the next attempt, so five
        /// refused connections end the loop with Closed. If an attempt raises neither event, only
        /// cancellation ends it: the Delay throws and the task ends as cancelled.
        /// </summary>
        private async Task ConnectionTaskAsync(CancellationToken ct)
        {
            // initial connection timed operation
            for (int attempt = 0; ct.IsCancellationRequested == false &&
                                  _status != ConnectionStatus.Connected && attempt < MaxConnectRetry; attempt++)
            {
                _status = ConnectionStatus.Connecting;
                _webSocketClient.Connect();

                while (_status == ConnectionStatus.Connecting)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(ConnectionWaitPeriodMs), ct).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Repeats ConnectAsync until connected or cancelled. Exceptions other than
        /// WebSocketConnectionException escape to Reconnect.
        /// </summary>
        private async Task ReconnectAsync(CancellationToken ct)
        {
            int retryCount = 0;
            while (ct.IsCancellationRequested == false && _status != ConnectionStatus.Connected)
            {
                try
                {
                    await ConnectAsync(ct).ConfigureAwait(true);
                }
                catch (WebSocketConnectionException ex)
                {
                    _logger.Warning(ex, "WebSocket reconnection fails");
                    retryCount++;
                }

                // if too many retry, we retry websocket on a fix delay
                if (retryCount == MaxReconnectRetry)
                {
                    // After two failures the loop waits 2000 ms and resets the count: fail, fail,
                    // pause, fail, fail, pause, and so on.
                    _logger.Warning("WebSocket reconnection reached max attempts");
                    retryCount = 0;
                    // Cancellation during this wait throws TaskCanceledException, which Reconnect
                    // handles.
                    await Task.Delay(TimeSpan.FromMilliseconds(ReconnectRetryDelayMs), ct);
                }
            }
        }

        #endregion

        #region Message Queue

        /// <summary>
        /// Sends the whole WebSocketEvent as UTF-8 JSON. Errors are logged here and never thrown.
        /// </summary>
        private void SendMessage(WebSocketEvent socketEvent)
        {
            try
            {
                string message = JsonConvert.SerializeObject(socketEvent);
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                _webSocketClient.Send(messageBytes);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Unable to send queued websocket message");
            }
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // After Dispose cancels _tokenSource, ticks do nothing.
            if (_tokenSource.Token.IsCancellationRequested == false)
            {
                try
                {
                    lock (_messageListLock)
                    {
                        // Peek, send, then dequeue, so the event stays queued while Send runs.
                        // SendMessage catches its own errors, so the event is dequeued whether or
                        // not the send worked.
                        if (_status == ConnectionStatus.Connected && _pendingEvents.TryPeek(out WebSocketEvent socketEvent))
                        {
                            SendMessage(socketEvent);
                            _pendingEvents.Dequeue();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "Unable to peek or dequeue a websocket messages form queue");
                }
            }
        }

        #endregion

        #region ServiceHandler

        /// <summary>
        /// The payload is ignored. The token is read on each request, so the reply carries the
        /// value current at that moment.
        /// </summary>
        private void OnAuthRequested(dynamic data)
        {
            SocketAuthTokenEventArgs authData = new()
            {
                Token = _applicationConfigurationService.GGAPIAuthenticationToken
            };

            // The reply goes through the queue, behind any events queued earlier.
            SendEvent(EventSocketAuthenticationToken, authData);
        }

        #endregion
    }
}
