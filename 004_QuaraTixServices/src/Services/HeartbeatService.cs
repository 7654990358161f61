/*
 * Sends at most one heartbeat analytics event per local calendar day. Start sets up a four-hour
 * timer and a power-resume subscription, then checks once right away, and all three triggers call
 * SendHeartbeat. SendHeartbeat compares the stored last heartbeat date with today. On a new day it
 * tracks the event built from the repository's properties, stores the current time in UTC and
 * resets those properties.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.HeartBeat;
using QuaraTix.Services.Interfaces;
using System.Timers;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// HeartbeatService service class.
    /// </summary>
    public class HeartbeatService : IHeartbeatService
    {
        #region Fields

        private readonly IAnalyticsService _analyticsService;
        private readonly IHeartbeatRepository _heartbeatRepository;
        private readonly ILogger _logger;
        private readonly IPowerMonitoringService _powerMonitoringService;
        /// <summary>
        /// Up to six timer checks a day; only the first check on a new local day sends anything.
        /// </summary>
        private readonly TimeSpan _nextCheckDelay = TimeSpan.FromHours(4);
        private readonly System.Timers.Timer _timer = new();
        private bool _disposed;

        #endregion

        #region Constructor, Destructor

        public HeartbeatService(
            IAnalyticsService analyticsService,
            IHeartbeatRepository heartbeatRepository,
            ILogger logger,
            IPowerMonitoringService powerMonitoringService)
        {
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _heartbeatRepository = heartbeatRepository ?? throw new ArgumentNullException(nameof(heartbeatRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _powerMonitoringService = powerMonitoringService ?? throw new ArgumentNullException(nameof(powerMonitoringService));
        }

        /////
        ///// Dispose
        /////
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the Heartbeat Service.
        /// </summary>
        /// <param name="disposing">true, if managed resources have to be freed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. With disposing false, the object is only marked as
            // disposed.
            if (_disposed == false)
            {
                if (disposing)
                {
                    _timer?.Dispose();
                    _powerMonitoringService.ResumeEvent -= PowerResumedEventHandler;
                }

                _disposed = true;
            }
        }

        #endregion

        #region IHeartbeatService implementation

        /// <summary>
        /// Each call adds one more Elapsed and ResumeEvent subscription.
        /// </summary>
        public void Start()
        {
            using (_logger.TimeAnalysis())
            {
                _timer.Interval = _nextCheckDelay.TotalMilliseconds;
                _timer.Elapsed += OnTimedEvent;
                _timer.Enabled = true;

                _powerMonitoringService.ResumeEvent += PowerResumedEventHandler;

                // Checks immediately instead of waiting four hours for the first tick.
                SendHeartbeat();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Timed event to send heartbeat.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            SendHeartbeat();
        }

        /// <summary>
        /// Send heartbeat after device get out of sleep
        /// </summary>
        /// <param name="sender">Object source</param>
        /// <param name="e">Event arguments</param>
        private void PowerResumedEventHandler(object sender, EventArgs e)
        {
            SendHeartbeat();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Send heartbeat if none was sent today.
        /// </summary>
        private void SendHeartbeat()
        {
            // With no stored date, the method returns without sending and without writing a date.
            DateTime? lastHeartbeatDateUTC = _heartbeatRepository.GetLastHeartbeatDate();
            if (lastHeartbeatDateUTC is null)
            {
                return;
            }

            // The date is stored in UTC and compared in local time, so the day boundary is local
            // midnight. Example: last heartbeat 23:30 local, check at 00:10 the next day gives
            // different dates, so it sends; a check at 20:00 on the same day sends nothing.
            DateTime lastHeartbeatDate = lastHeartbeatDateUTC.Value.ToLocalTime();
            DateTime currentDate = DateTime.Now;

            if (currentDate.Date != lastHeartbeatDate.Date)
            {
                TrackHeartbeatEvent(currentDate);
                // The date is written only after the event has been tracked.
                _heartbeatRepository.UpdateLastHeartbeatDate(currentDate.ToUniversalTime());
            }
        }

        /// <summary>
        /// Track a heartbeat event
        /// </summary>
        private void TrackHeartbeatEvent(DateTime dateTime)
        {
            Dictionary<string, string> vadsStatusAnalyticProperties = _heartbeatRepository.GetVadsStatusAnalyticsProperties();
            AnalyticsEvent analyticsEvent = AnalyticsEvent.CreateHeartbeatEvent(
                dateTime,
                vadsStatusAnalyticProperties,
                _heartbeatRepository.GetVadUsageAnalyticsProperties(),
                _heartbeatRepository.GetAppRoutingUsagesAnalyticsProperties(),
                _heartbeatRepository.GetFallbackAnalyticsProperties());

            // The factory's result is checked, and nothing is tracked when it is null.
            if (analyticsEvent != null)
            {
                _analyticsService.Track(analyticsEvent);
            }

            // Runs whether or not an event was tracked, so the properties start fresh after each
            // daily check that finds a new day.
            _heartbeatRepository.ResetProperties();
        }

        #endregion
    }
}
