/*
 * Turns the websocket's sub-app-ready event into a .NET event. The constructor registers a handler
 * for that event name, each non-null payload becomes event args carrying the sub-app name, and
 * Dispose unregisters the name.
 */
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Services.GGWebSocket;

namespace QuaraTix.Services.SubApps
{
    public class SubAppsEventsService : ISubAppsEventsService, IDisposable
    {
        private const string EventSubAppReady = "EVENT_SUB_APP_READY";

        private readonly IGGWebSocketService _ggWebSocketService;

        /// <summary>
        /// Explicit accessors store subscribers in the private delegate that the websocket handler
        /// invokes.
        /// </summary>
        public event EventHandler<SubAppsEventArgs>? SubAppReady
        {
            add => _subAppReady += value;
            remove => _subAppReady -= value;
        }

        private EventHandler<SubAppsEventArgs>? _subAppReady;

        public SubAppsEventsService(IGGWebSocketService ggWebSocketService)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");

            _ggWebSocketService.RegisterEvent<SubAppReadyData>(EventSubAppReady, OnGgWebSocketSubAppReadyEventHandler);
        }

        #region private methods

        private void OnGgWebSocketSubAppReadyEventHandler(SubAppReadyData subAppReadyData)
        {
            // A null payload is dropped without raising SubAppReady.
            if (subAppReadyData == null)
            {
                return;
            }

            var subAppReadyEventArgs = new SubAppsEventArgs(subAppReadyData.SubAppName);

            // Nothing happens when no handler is attached.
            _subAppReady?.Invoke(this, subAppReadyEventArgs);
        }

        #endregion

        #region dispose section

        private bool _disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose a no-op, so the event name is unregistered at most
            // once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _ggWebSocketService.UnregisterEvent(EventSubAppReady);
                }

                _disposedValue = true;
            }
        }

        #endregion
    }
}
