using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Authentication;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Socket;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.GGWebSocket.Sockets.Client;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace QuaraTix.Services.GGWebSocket
{

    /// <summary>
    /// This websocket service is dedicated to receiving and sending events from/to the GG websocket.
    /// </summary>
    public class GGWebSocketService : IGGWebSocketService, IDisposable
    {
        /// <summary>
        /// Connection status of the websocket service
        /// </summary>
        internal enum ConnectionStatus
        {
            None,
            /// <summary>
            /// Status of the websocket when connection is being establish.
            /// </summary>
            Connecting,
            /// <summary>
            /// Status of the websocket when connection is ready to send/receive websocket messages.
            /// </summary>
            Connected,
            /// <summary>
            /// Status of the websocket when none of the requests are allowed because we are closing it
            /// </summary>
            Closing,
            /// <summary>
            /// Status of the websocket when none of the requests are allowed because we closed
            /// </summary>
            Closed
        }
        /// <summary>
        /// Maximum number of retry when initiate connection  
        /// </summary>
        private const int MaxConnectRetry = 5;

        /// <summary>
        /// Maximum number of retry when reinitiate connection in case of websocket closed intempestively.  
        /// </summary>
        private const int MaxReconnectRetry = 2;

        /// <summary>
        /// Maximum number of messages stored on the queue if we can't send it directly
        /// </summary>
        private const int MaxQueueSize = 150;

        /// <summary>
        /// Interval in milliseconds between each check of the event queue to send on the websocket
        /// </summary>
        private const int EventQueueCheckMs = 15;

        /// <summary>
        /// Retry delay in milliseconds after reaching maximum reconnect attempts 
        /// </summary>
        private const int ReconnectRetryDelayMs = 2000;

        /// <summary>
        /// Time to wait between verification on the status websocket.
        /// </summary>
        private const int ConnectionWaitPeriodMs = 50;

        /// <summary>
        /// The backend to gamegrid api authentication requested event type.
        /// </summary>
        private const string EventSocketAuthenticationRequested = "EVENT_SOCKET_AUTHENTICATION_REQUESTED";

        /// <summary>
        /// The backend on response to gamegrid api authentication authentication token response event type.
        /// </summary>
        private const string EventSocketAuthenticationToken = "EVENT_SOCKET_AUTHENTICATION_TOKEN";

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Application configuration
        /// </summary>
        private readonly IApplicationConfigurationService _applicationConfigurationService;

        /// <summary>
        /// Web socket client
        /// </summary>
        private readonly IWebSocketClient _webSocketClient;

        /// <summary>
        /// Current instance status
        /// </summary>
        private ConnectionStatus _status;

        /// <summary>
        /// Cancellation token source use on connection
        /// </summary>
        private CancellationTokenSource? _connectionTokenSource;

        /// <summary>
        /// Connection timeout
        /// </summary>
        private readonly double _connectTimeoutSec = 10;

        /// <summary>
        /// Lock object for ensure thread-safe operations on message queue.
        /// </summary>
        private readonly object _messageListLock = new object();

        /// <summary>
        /// The global cancellation token
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Map of websocket event with their corresponding callback handler
        /// </summary>
        private readonly IDictionary<string, WebSocketEventHandler> _events = new Dictionary<string, WebSocketEventHandler>();

        /// <summary>
        /// Queue of websocket messages waiting to be send
        /// </summary>
        private readonly Queue<WebSocketEvent> _pendingEvents = new Queue<WebSocketEvent>();

        /// <summary>
        /// Timer used for scheduling task
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        /// <summary>
        /// The delay of event queue check occurrence
        /// </summary>
        private readonly TimeSpan _nextCheckDelay = TimeSpan.FromMilliseconds(EventQueueCheckMs);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="webSocketClient">The websocket client abstraction <see cref="IWebSocketClient"/></param>
        /// <param name="applicationConfigurationService">The application configuration service <see cref="IApplicationConfigurationService"/></param>
        /// <exception cref="ArgumentNullException">When a required parameter is null</exception>
        public GGWebSocketService(ILogger logger, IWebSocketClient webSocketClient, IApplicationConfigurationService applicationConfigurationService)
        {
            // All three dependencies are required; a null one fails construction before any
            // handler or timer is wired up.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _webSocketClient = webSocketClient ?? throw new ArgumentNullException(nameof(webSocketClient));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            // Wiring the client events and starting the queue timer here means queued events start
            // draining as soon as the status becomes Connected, without a separate start call.
            RegisterHandlers();
            // Registered by the service itself so any authentication request from the backend is
            // answered with the configured token; Dispose removes it again.
            RegisterEvent(EventSocketAuthenticationRequested, OnAuthRequested);
        }

        /// <summary>
        /// Connects the websocket instance if it is not already connected
        /// </summary>
        public void Connect()
        {
            using (_logger.TimeAnalysis())
            {
                // Connecting while already Connected is a no-op; from any other status, including
                // Connecting or Closing, a fresh attempt starts.
                if (_status != ConnectionStatus.Connected)
                {
                    // A new token source per connect lets Disconnect cancel only this attempt and
                    // the reconnect loop tied to it, leaving the global timer token untouched. A
                    // connect or reconnect loop still running on the previous token is stopped.
                    _connectionTokenSource?.Cancel();
                    _connectionTokenSource = new CancellationTokenSource();
                    _status = ConnectionStatus.Connecting;
                    try
                    {
                        // Blocks the caller until ConnectAsync ends, which is at most the connect
                        // timeout of 10 seconds or earlier on failure or cancellation.
                        Task.Run(async () => await ConnectAsync(_connectionTokenSource.Token).ConfigureAwait(true)).Wait();
                    }
                    catch (AggregateException exc)
                    {
                        // Unwraps the AggregateException from Wait so the caller sees the
                        // WebSocketConnectionException or cancellation thrown inside ConnectAsync.
                        throw exc.InnerExceptions.FirstOrDefault();
                    }

                    // ConnectAsync can also return without throwing, for example when the timeout
                    // delay wins the race, so the status is checked again here.
                    if (_status != ConnectionStatus.Connected)
                    {
                        throw new WebSocketConnectionException("Websocket connection fails and reach max retry count");
                    }
                }
            }
        }

        public void Disconnect()
        {
            using (_logger.TimeAnalysis())
            {
                // Cancelled in every status, and before Close, so the Closed event that follows
                // Close does not trigger Reconnect, and a reconnect loop waiting between attempts
                // stops.
                _connectionTokenSource?.Cancel();
                switch (_status)
                {
                    case ConnectionStatus.Connecting:
                    case ConnectionStatus.Connected:
                        // Closing is not Connected, so OnWebSocketClose sees a non-Connected last
                        // status and skips reconnection.
                        _status = ConnectionStatus.Closing;
                        _webSocketClient.Close();
                        _logger.Debug("Websocket close pending");
                        break;
                }
            }
        }

        public void RegisterEvent(string eventName, Action callback)
        {
            // The first registration for a name wins; a later duplicate is silently ignored rather
            // than replacing the handler.
            lock (_events)
            {
                _events.TryAdd(eventName, new WebSocketEventHandler(callback));
            }
        }

        public void RegisterEvent<TPayload>(string eventName, Action<TPayload> callback)
        {
            // The typed callback is wrapped so that JSON data is converted to TPayload and
            // conversion errors are logged instead of thrown.
            GGWebSocketEvent webSocketsEvent = CreateGGWebSocketEvent(eventName, callback);
            lock (_events)
            {
                _events.TryAdd(eventName, new WebSocketEventHandler(webSocketsEvent.Callback));
            }
        }

        public void UnregisterEvent(string eventName)
        {
            using (_logger.TimeAnalysis())
            lock (_events)
            {
                _events.Remove(eventName);
            }
        }

        public void SendEvent(string eventName, object data)
        {
            using (_logger.TimeAnalysis())
            {
                // Events are never sent directly; they are queued and sent one per timer tick,
                // only while Connected.
                var e = new WebSocketEvent
                {
                    Event = eventName,
                    Data = data
                };
                try
                {
                    AddMessageToQueue(e);
                }
                catch (Exception e1)
                {
                    _logger.Warning(e1, "Unable to send websocket message, add to queue");
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _logger.Debug("Disposing of the GG websocket and events");
            // The auth handler is removed before disconnecting, so no token is queued during
            // shutdown.
            UnregisterEvent(EventSocketAuthenticationRequested);
            Disconnect();
            // Cancelling the global token stops OnTimedEvent from touching the queue if a tick is
            // already pending.
            _tokenSource.Cancel();
            _tokenSource.Dispose();
            _connectionTokenSource?.Cancel();
            _connectionTokenSource?.Dispose();
            // Unhooks the client and timer events so callbacks already scheduled cannot reach this
            // disposed instance.
            UnregisterHandlers();
            _timer.Dispose();
            _events.Clear();
        }

        /// <summary>
        /// Add a websocket event to the queue
        /// </summary>
        /// <param name="socketEvent">The websocket event</param>
        void AddMessageToQueue(WebSocketEvent socketEvent)
        {
            lock (_messageListLock)
            {
                _pendingEvents.Enqueue(socketEvent);

                // Bounded at 150 entries; when full, the oldest pending event is dropped so the
                // newest is kept. For example, the 151st enqueue leaves 150 items.
                if (_pendingEvents.Count > MaxQueueSize)
                {
                    _pendingEvents.Dequeue(); //if reaching max queue size, remove the first element of the queue to limit memory consumption
                }
            }
        }

        /// <summary>
        /// Attempt to reconnect the websocket instance, if the instance closes.
        /// </summary>
        void Reconnect()
        {
            // Reconnects only after an unexpected close: a cancelled token means Disconnect or
            // Dispose asked for the close.
            if (_connectionTokenSource != null && !_connectionTokenSource.IsCancellationRequested && _status == ConnectionStatus.Closed)
            {
                _logger.Debug("The GG websocket has been closed unexpectedly, trying to re-initiate connection");
                // Set before the background task starts, so a second close event cannot start a
                // parallel reconnect loop.
                _status = ConnectionStatus.Connecting;

                Task.Run(async () =>
                {
                    try
                    {
                        await ReconnectAsync(_connectionTokenSource.Token).ConfigureAwait(true);
                    }
                    catch (TaskCanceledException)
                    {
                        _logger.Debug("Connection cancellation has been requested, shutdown is ongoing, stop reconnection attempt properly.");
                    }
                    catch (Exception e)
                    {
                        // Closed is restored on an unexpected failure so a later close event can
                        // try to reconnect again.
                        _status = ConnectionStatus.Closed;
                        _logger.Error(e, "Unexpected error on WebSocket reconnection");
                    }
                });
            }
        }

        /// <summary>
        /// Handle the received websocket event
        /// </summary>
        /// <param name="webSocketData">The websocket data received</param>
        void HandleDataEvent(string webSocketData)
        {
            try
            {
                var webSocketEvent = JsonConvert.DeserializeObject<WebSocketEvent>(webSocketData);
                // Events with no registered handler are ignored without logging.
                WebSocketEventHandler? eventHandler;
                lock (_events)
                {
                    _events.TryGetValue(webSocketEvent.Event, out eventHandler);
                }
                if (eventHandler != null)
                {
                    _logger.Debug($"Received a websocket message of event type {webSocketEvent.Event} on the GG websocket");
                    try
                    {
                        // Handler exceptions are caught here, so one faulty callback cannot stop
                        // later messages being dispatched.
                        eventHandler.Callback(webSocketEvent.Data);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Error on GGWebSocketService callback");
                    }
                    
                }
            }
            catch (JsonException e)
            {
                _logger.Error(e, "Deserialize error on a GG websocket event");
            }
            catch (AggregateException ex)
            {
                var exception = ex.InnerExceptions.FirstOrDefault();
                _logger.Error(exception, "Thread error on a GG websocket event");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unknown error on Websocket message handling");
            }
        }

        /// <summary>
        /// On websocket we receive a message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message">The received message</param>
        void OnWebSocketMessage(object? sender, MessageEventArgs message)
        {
            HandleDataEvent(message.Data);
        }

        void OnWebSocketOpen(object? sender, EventArgs message)
        {
            _logger.Debug("Successfully connected to GG websocket");
            _status = ConnectionStatus.Connected;
        }

        void OnWebSocketError(object? sender, ErrorEventArgs message)
        {
            _logger.Warning($"Error in the GG websocket: {message.Message}");
        }

        void OnWebSocketClose(object? sender, CloseEventArgs message)
        {
            var lastStatus = _status;
            // The status is captured before being overwritten, because only a close from the
            // Connected state counts as unexpected and leads to a reconnect.
            _status = ConnectionStatus.Closed;
            if (lastStatus == ConnectionStatus.Connected)
            {
                _logger.Warning("The GG websocket has been closed with code: " + message.Code);
                Reconnect();
            }
        }

        void RegisterHandlers()
        {
            //Register our local websocket handler
            _webSocketClient.OnMessage += OnWebSocketMessage;
            _webSocketClient.OnOpen += OnWebSocketOpen;
            _webSocketClient.OnError += OnWebSocketError;
            _webSocketClient.OnClose += OnWebSocketClose;

            _timer.Interval = _nextCheckDelay.TotalMilliseconds;
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
        }

        void UnregisterHandlers()
        {
            //Unregister our local websocket handler
            _webSocketClient.OnClose -= OnWebSocketClose;
            _webSocketClient.OnError -= OnWebSocketError;
            _webSocketClient.OnOpen -= OnWebSocketOpen;
            _webSocketClient.OnMessage -= OnWebSocketMessage;

            _timer.Elapsed -= OnTimedEvent;
        }

        /// <summary>
        /// Connection task launching with timeout
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        /// <exception cref="WebSocketConnectionException">Error with network connection</exception>
        async Task ConnectAsync(CancellationToken ct)
        {
            try
            {
                // Races the retry loop against a 10 second delay; whichever finishes first decides
                // the outcome. A timeout cancels the connect loop and waits for it to end.
                using var attemptSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
                Task connectionTask = ConnectionTaskAsync(attemptSource.Token);
                var task = await Task.WhenAny(connectionTask,
                    Task.Delay(TimeSpan.FromSeconds(_connectTimeoutSec), ct)).ConfigureAwait(true);
                if (task != connectionTask)
                {
                    attemptSource.Cancel();
                    await Task.WhenAny(connectionTask).ConfigureAwait(true);
                }

                // Only a faulted winner is rethrown; a cancelled Task.Delay propagates through the
                // await of WhenAny's result only if awaited, so it falls through to the status
                // check.
                if (task.IsFaulted)
                {
                    throw task.Exception!;
                }

                if (_status != ConnectionStatus.Connected)
                {
                    throw new WebSocketConnectionException("Websocket connection reach max attempt or timeout");
                }
            }
            catch (AggregateException ex)
            {
                var exception = ex.InnerExceptions.FirstOrDefault();
                throw new WebSocketConnectionException("Websocket connection fails on task launch", exception);
            }
            finally
            {
                // Any non-Connected outcome leaves the status as Closed, so Connect and Reconnect
                // see a consistent final state.
                if (_status != ConnectionStatus.Connected)
                {
                    _status = ConnectionStatus.Closed;
                }
            }
        }

        /// <summary>
        /// If connection fails, retry for a certain number of attempts.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        async Task ConnectionTaskAsync(CancellationToken ct)
        {
            // Makes up to 5 client connect calls, stopping early on cancellation or once
            // OnWebSocketOpen has set Connected.
            for (int attempt = 0; !ct.IsCancellationRequested && _status != ConnectionStatus.Connected && attempt < MaxConnectRetry; attempt++)
            {
                _status = ConnectionStatus.Connecting;
                _webSocketClient.Connect();
                // Polls every 50 ms until an open or close event changes the status away from
                // Connecting.
                while (_status == ConnectionStatus.Connecting)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(ConnectionWaitPeriodMs), ct).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Reconnection task trying to infinitely reconnect by waiting a certain amount of time after having reach max attempts.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        async Task ReconnectAsync(CancellationToken ct)
        {
            var retryCount = 0;
            // Loops until connected or cancelled, with no overall limit on attempts.
            while (!ct.IsCancellationRequested && _status != ConnectionStatus.Connected)
            {
                try
                {
                    await ConnectAsync(ct).ConfigureAwait(true);
                }
                catch (WebSocketConnectionException e)
                {
                    _logger.Warning(e, "WebSocket reconnection fails");
                    retryCount++;
                }

                // After reaching max number of reconnect attempts.
                // uses a higher delay time because the connection has been declared as lost after the first disconnection.
                if (retryCount == MaxReconnectRetry)
                {
                    _logger.Warning("WebSocket reconnection reached max attempts");
                    retryCount = 0;
                    await Task.Delay(ReconnectRetryDelayMs, ct);
                }
            }
        }

        void SendMessage(WebSocketEvent socketEvent)
        {
            try
            {
                var websocketEventString = JsonConvert.SerializeObject(socketEvent);
                var websocketEventArray = Encoding.UTF8.GetBytes(websocketEventString);
                _webSocketClient.Send(websocketEventArray);
            }
            catch (Exception e1)
            {
                _logger.Warning(e1, "Unable to send queued websocket message");
            }
        }

        void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (!_tokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    WebSocketEvent message;
                    lock (_messageListLock) //Ensure thread-safe operation on event queue
                    {
                        // The peek, send and dequeue happen under one lock, so an enqueue that
                        // overflows cannot drop the message being sent, and the message is removed
                        // only after the send.
                        if (_status == ConnectionStatus.Connected && _pendingEvents.TryPeek(out message))
                        {
                            // SendMessage catches its own errors, so a failed send still dequeues
                            // and the message is lost rather than retried.
                            SendMessage(message);
                            _pendingEvents.Dequeue();
                        }
                    }
                }
                catch (Exception e1)
                {
                    _logger.Warning(e1, "Unable to peek or dequeue a websocket messages form queue");
                }
            }
        }

        void OnAuthRequested()
        {
            var eventData = new SocketAuthTokenEventArgs
            {
                Token = _applicationConfigurationService.GGAPIAuthenticationToken
            };

            SendEvent(EventSocketAuthenticationToken, eventData);
        }

        GGWebSocketEvent CreateGGWebSocketEvent<TPayload>(string eventName, Action<TPayload> onDataReceived)
        {
            ArgumentNullException.ThrowIfNull(onDataReceived, nameof(onDataReceived));

            // Inject the catch exception behavior on websocket event managements
            return new GGWebSocketEvent(eventName, (data) =>
            {
                // Null data is passed straight to the callback without conversion.
                if (data == null)
                {
                    onDataReceived.Invoke(default);
                    return;
                }

                // Only a JSON object or array is converted; a primitive value or a non-JToken is
                // logged and dropped.
                if (data is not JToken jtokenData || (!(data is JObject) && !(data is JArray)))
                {
                    _logger.Error($"{eventName}: Unexpected event data: {data}");
                    return;
                }

                try
                {
                    var jsonValue = jtokenData.ToObject<TPayload>();
                    onDataReceived.Invoke(jsonValue);
                }

                catch (JsonSerializationException e)
                {
                    _logger.Error(e, $"{eventName}: Unexpected event data format: {data}");
                }
            });
        }
    }
}
