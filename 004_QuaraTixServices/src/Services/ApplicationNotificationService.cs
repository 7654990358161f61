/*
 * Sends a ready notification to GG on a background task. When the engine reports running, it first
 * asks for a device metadata refresh and waits up to two seconds for the MetadataChanged event.
 * The handler unsubscribes itself and signals an AutoResetEvent, which releases the waiting task.
 * A false ready response or any exception triggers shutdown with GG_APP_READY. Dispose releases
 * the wait handle and removes the subscription if it is still attached.
 */
using System;
using System.Threading;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;
using QuaraTix.Models.Shutdown;
using System.Threading.Tasks;

namespace QuaraTix.Services.Services
{
    public class ApplicationNotificationService : IApplicationNotificationService, IDisposable
    {
        /// <summary>
        /// In milliseconds; after this the refresh wait gives up, and the ready message is sent
        /// whether or not metadata arrived.
        /// </summary>
        private const int MAX_RESPONSE_WAITING_TIME = 2_000;
        private readonly ILogger _logger;
        private readonly IApplicationRegistrationService _applicationRegistrationService;
        private readonly IGGDeviceEventService _ggDeviceEventService;
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly IShutdownStackService _shutdownStackService;
        /// <summary>
        /// Starts unsignaled and is set only by OnMetadataChanged; as an AutoResetEvent it resets
        /// itself after releasing one waiter.
        /// </summary>
        private readonly AutoResetEvent _metadataRefreshed = new(false);
        private bool _disposed;
        /// <summary>
        /// Records whether OnMetadataChanged is attached, so unsubscribing happens only when
        /// needed.
        /// </summary>
        private bool _registered;

        public ApplicationNotificationService(ILogger logger, IApplicationRegistrationService applicationRegistrationService, IGGDeviceEventService ggDeviceEventService, IGGWebSocketService ggWebSocketService, IShutdownStackService shutdownStackService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _applicationRegistrationService = applicationRegistrationService ?? throw new ArgumentNullException(nameof(applicationRegistrationService));
            _ggDeviceEventService = ggDeviceEventService ?? throw new ArgumentNullException(nameof(ggDeviceEventService));
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _shutdownStackService = shutdownStackService ?? throw new ArgumentNullException(nameof(shutdownStackService));
        }

        public void SendAppIsReady()
        {
            using var _ = _logger.TimeAnalysis();
            // Not awaited, so the caller returns at once; failures are handled inside and never
            // reach the caller.
            Task.Run(async () =>
            {
                try
                {
                    if (await _applicationRegistrationService.IsEngineRunning())
                    {
                        // The handler is attached before the refresh event is sent, so a quick
                        // reply is not missed.
                        _ggDeviceEventService.MetadataChanged += OnMetadataChanged;
                        _registered = true;
                        _ggWebSocketService.SendEvent(Constants.GGEvents.EVENT_REFRESH_MM_DEVICE_METADATA);
                        // The return value is ignored, so a timeout after 2,000 ms still goes on
                        // to send ready.
                        _metadataRefreshed.WaitOne(MAX_RESPONSE_WAITING_TIME);
                    }

                    var response = await _applicationRegistrationService.SendGGAppReady();

                    // A false response ends the same way as an exception: both shut the
                    // application down.
                    if (!response)
                    {
                        _shutdownStackService.Shutdown(ShutdownReasons.GG_APP_READY);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"There was trying to send App is ready to GG");

                    _shutdownStackService.Shutdown(ShutdownReasons.GG_APP_READY);
                }
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the managed cleanup is guarded; _disposed is set on every call.
            if (!_disposed && disposing)
            {
                _metadataRefreshed?.Dispose();

                if (_registered)
                {
                    _ggDeviceEventService.MetadataChanged -= OnMetadataChanged;
                    _registered = false;
                }
            }

            _disposed = true;
        }

        private void OnMetadataChanged(object sender, MetadataEventArgs e)
        {
            using var _ = _logger.TimeAnalysis();
            // One-shot handler: it detaches itself so later metadata changes do not signal the
            // event again.
            _ggDeviceEventService.MetadataChanged -= OnMetadataChanged;
            _registered = false;
            _metadataRefreshed.Set();
        }
    }
}
