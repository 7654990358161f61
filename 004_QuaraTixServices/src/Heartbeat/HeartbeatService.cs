/*
 * Sends at most one heartbeat analytics event per local calendar day. Start arms a timer that
 * fires every four hours, subscribes to the power monitor's resume event and sends a heartbeat
 * straight away, and all three paths lead to SendHeartbeat. SendHeartbeat reads the last stored
 * heartbeat date from the repository. Only when today's local date differs from it does it gather
 * the analytics properties, track the event, reset the accumulated usages and store the new date.
 * Dispose releases the timer and removes the resume subscription.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Heartbeat.Repository;
using QuaraTix.Services.PowerMonitoring;

namespace QuaraTix.Services.Heartbeat
{
    public class HeartbeatService : IHeartbeatService, IDisposable
    {
        /// <summary>
        /// Time between checks. A check does nothing unless the local date has changed, so this
        /// bounds how long after the date changes the next heartbeat waits, unless a power resume
        /// comes first.
        /// </summary>
        private readonly TimeSpan _nextCheckDelay = TimeSpan.FromHours(4);
        private readonly System.Timers.Timer _timer = new Timer();

        private readonly IAnalyticsService _analyticsService;
        private readonly IHeartbeatRepository _heartbeatRepository;
        private readonly ILogger _logger;
        private readonly IPowerMonitoringService _powerMonitoringService;
        private bool _disposed;

        public HeartbeatService(
            IAnalyticsService analyticsService,
            IHeartbeatRepository heartbeatRepository,
            ILogger logger,
            IPowerMonitoringService powerMonitoringService)
        {
            _analyticsService = analyticsService ??
                                throw new ArgumentNullException(nameof(analyticsService));
            _heartbeatRepository = heartbeatRepository ??
                                   throw new ArgumentNullException(nameof(heartbeatRepository));
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));
            _powerMonitoringService = powerMonitoringService ??
                                      throw new ArgumentNullException(nameof(powerMonitoringService));
        }

        public void Start()
        {
            using var timeTaken = _logger.TimeAnalysis();

            _timer.Interval = _nextCheckDelay.TotalMilliseconds;
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
            _powerMonitoringService.ResumeEvent += PowerResumedEventHandler;

            // Sends right away instead of waiting out the first four-hour interval.
            SendHeartbeat();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _timer?.Dispose();
                    _powerMonitoringService.ResumeEvent -= PowerResumedEventHandler;
                }

                _disposed = true;
            }
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            SendHeartbeat();
        }

        private void PowerResumedEventHandler(object sender, EventArgs e)
        {
            SendHeartbeat();
        }

        private void SendHeartbeat()
        {
            var lastHeartbeatDate = _heartbeatRepository.GetLastHeartbeatDate();

            // A null date means the store returned no value even after the repository's retries.
            // Nothing is sent or written, so the next timer tick or resume tries again.
            if (!lastHeartbeatDate.HasValue)
            {
                return;
            }

            var date = lastHeartbeatDate.Value.ToLocalTime();
            var now = DateTime.Now;

            // Compares calendar days only. With the last heartbeat at 21:00 yesterday, a check at
            // 01:00 today sends. A check at 23:59 on the same day as the last heartbeat does not.
            if (now.Date != date.Date)
            {
                TrackHeartbeatEvent(now);
                // The date is stored after tracking, so an exception while gathering properties
                // leaves the old date in place and the next check tries again.
                _heartbeatRepository.UpdateLastHeartbeatDate(now.ToUniversalTime());
            }
        }

        private void TrackHeartbeatEvent(DateTime dateTime)
        {
            var devicesStatusProperties = _heartbeatRepository.GetVadsStatusAnalyticsProperties();
            var vadUsageAnalyticsProperties = _heartbeatRepository.GetVadUsageAnalyticsProperties();
            var appRoutingUsagesProperties = _heartbeatRepository.GetAppRoutingUsagesAnalyticsProperties();
            var fallbackAnalyticsProperties = _heartbeatRepository.GetFallbackAnalyticsProperties();

            var analyticsEvent = AnalyticsEvent.CreateHeartbeatEvent(
                dateTime,
                devicesStatusProperties,
                vadUsageAnalyticsProperties,
                appRoutingUsagesProperties,
                fallbackAnalyticsProperties);

            // The factory may return null. Then nothing is tracked, but the usages below are still
            // reset.
            if (analyticsEvent != null)
            {
                _analyticsService.Track(analyticsEvent);
            }

            _heartbeatRepository.ResetProperties();
        }
    }
}
