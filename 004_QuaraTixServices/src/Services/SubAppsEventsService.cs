/*
 * Turns sub-app ready notifications arriving over the GG web socket into a .NET SubAppReady event.
 * The constructor builds a one-entry event list that pairs the EVENT_SUB_APP_READY name with a
 * registration id and the private handler, then registers that list with the socket service.
 * Dispose unregisters the same list. When the socket service calls the handler, the payload is
 * converted to SubAppReadyData and its SubAppName is passed to subscribers.
 */
namespace QuaraTix.Services.Services
{
    using System;
    using System.Collections.Generic;

    using Constants;

    using Models.Events.SubApps;
    using Models.Socket;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Logging;

    using Interfaces;

    /// <summary>
    /// Subapps events service. All subapp status events are managed by this service.
    /// </summary>
    public class SubAppsEventsService :
        ISubAppsEventsService,
        IDisposable
    {
        /// <summary>
        /// Registration id sent along with the event registration; through nameof it evaluates to
        /// "QuaraTix.SubAppService.SubAppReady".
        /// </summary>
        private const string EventSubAppReadyId = nameof(QuaraTix) + ".SubAppService." + nameof(SubAppReady);
        private const string EventSubAppReady = "EVENT_SUB_APP_READY";

        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;
        /// <summary>
        /// Kept as a field so Dispose can unregister exactly the list that the constructor
        /// registered.
        /// </summary>
        private readonly List<GGWebSocketEvent> _ggEvents = new List<GGWebSocketEvent>();

        /// <summary>
        /// Explicit backing delegate for SubAppReady. It is null until the first subscriber is
        /// added, hence the null-conditional invoke in the handler.
        /// </summary>
        private EventHandler<SubAppsEventArgs> _subAppReady;

        private bool _disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubAppsEventsService"/> class.
        /// </summary>
        /// <param name="ggWebSocketService">The GG web socket service used to communicate with Sonar.</param>
        /// <param name="logger">The logger used to log events.</param>
        public SubAppsEventsService(IGGWebSocketService ggWebSocketService, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), $"Can't be null");
            _logger = logger ?? throw new ArgumentNullException(nameof(logger), $"Can't be null");

            _ggEvents.Add(new GGWebSocketEvent(EventSubAppReady, EventSubAppReadyId, OnGgWebSocketSubAppReadyEventHandler));

            _ggWebSocketService.RegisterEvents(_ggEvents);
        }

        /// <summary>
        /// Fired when a SubApp is ready.
        /// </summary>
        public event EventHandler<SubAppsEventArgs> SubAppReady
        {
            add => _subAppReady += value;
            remove => _subAppReady -= value;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second unregistration when Dispose is called more than once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    _ggWebSocketService.UnregisterEvents(_ggEvents);
                }

                _disposedValue = true;
            }
        }

        private void OnGgWebSocketSubAppReadyEventHandler(object data)
        {
            // Payloads that are not JSON objects are logged and dropped without raising the event.
            if (!(data is JObject jObject))
            {
                _logger.Error($"Unexpected event data: {data}");

                return;
            }

            SubAppReadyData subAppReadyData;

            try
            {
                subAppReadyData = jObject.ToObject<SubAppReadyData>();
            }
            catch (JsonSerializationException e)
            {
                // Only JsonSerializationException is handled here; a payload that fails to map is
                // logged and no event is raised.
                _logger.Error(e, $"Unexpected event data format: {data}");

                return;
            }

            var eventArgs = new SubAppsEventArgs(subAppReadyData.SubAppName);
            _subAppReady?.Invoke(this, eventArgs);
        }
    }
}
