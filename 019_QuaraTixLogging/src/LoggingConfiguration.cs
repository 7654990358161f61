/*
 * Builds the process-wide Serilog logger, which writes to the console and to Sentry. Events sent
 * to Sentry are throttled by a counter: the BeforeSend callback spends it and a static timer
 * refills it. The user identity is kept as a Sentry scope tag. CreateLogger resets the user to
 * anonymous, so UserUuid must be set after CreateLogger runs.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Exceptions;
using QuaraTix.Logging.Constants;
using Serilog.Events;

namespace QuaraTix.Logging
{
    public class LoggingConfiguration : ILoggingConfiguration
    {
        private const float ErrorSampleRate = 0.01f;
        private const int MaxEventCapacity = 100;
        private const string SerilogOutputTemplate = "[{Timestamp:MM/dd/yy HH:mm:ss}] [{Level:u4}] {Message:lj}{NewLine}{Exception}";
        private const string QuaratixSentryDsn = "YOUR_SENTRY_DSN";
        private const string QuaratixSentryUserIdTagName = "UserId";
        private const string DefaultSentryUserId = "Unknown";
        /// <summary>
        /// The interval is 15 * 60 * 1000 = 900000 ms, or 15 minutes. The timer is static, so every
        /// constructed instance subscribes its own handler to the same timer.
        /// </summary>
        private static readonly Timer _timer = new Timer(15 * 60 * 1000);

        private Guid _userUuid;
        /// <summary>
        /// Starts at 50 and drops by one for each event that reaches BeforeSend. The timer adds one
        /// back each tick, up to MaxEventCapacity.
        /// </summary>
        private int _currentEventCapacity = 50;

        public LoggingConfiguration()
        {
            _userUuid = Configuration.AnonymousUserUuid;
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
        }

        public ILogger CreateLogger(LogEventLevel logEventLevel, string environment, string applicationVersion, bool isTimeAnalysisEnabled, IEnumerable<KeyValuePair<string, string>> tags)
        {
            ArgumentNullException.ThrowIfNull(tags);

            // Replaces the global Serilog.Log.Logger. The pipeline passes Debug and above, and the
            // console sink filters further to logEventLevel. Entries at Error and above go to
            // standard error.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.WithExceptionDetails()
                .WriteTo.Console(logEventLevel.ToSerilog(), SerilogOutputTemplate, standardErrorFromLevel: Serilog.Events.LogEventLevel.Error)
                .WriteTo.Sentry(o =>
                {
                    o.AttachStacktrace = true;
                    o.StackTraceMode = StackTraceMode.Enhanced;
                    o.Dsn = QuaratixSentryDsn;
                    o.Environment = environment;
                    o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                    // Entries from Debug to Warning become Sentry breadcrumbs. Only Error and
                    // Fatal become Sentry events.
                    o.MinimumEventLevel = Serilog.Events.LogEventLevel.Error;
                    // A rate of 0.01 keeps about 1 in 100 error events.
                    o.SampleRate = ErrorSampleRate;
                    o.Release = applicationVersion;
                    o.SendDefaultPii = false;
                    o.SetBeforeSend((sentryEvent, _) =>
                    {
                        // Returning null drops the event. After 50 events with no refill, further
                        // events are dropped until a timer tick restores capacity.
                        if (_currentEventCapacity <= 0)
                            return null;
                        _currentEventCapacity--;
                        return sentryEvent;
                    });
                })
                .CreateLogger();

            SetSentryTags(tags);

            // Clears any user set before this call, because the new logger starts as anonymous.
            UserUuid = Configuration.AnonymousUserUuid;
            return isTimeAnalysisEnabled ? new TimeAnalysisLogger(Serilog.Log.Logger) : new Logger(Serilog.Log.Logger);
        }

        public Guid UserUuid
        {
            get => _userUuid;
            set
            {
                _userUuid = value;
                SentrySdk.ConfigureScope(scope =>
                {
                    // The anonymous GUID is reported as "Unknown". Any other GUID is reported by
                    // its string form, both as a tag and as the user id.
                    var userId = value != Configuration.AnonymousUserUuid
                        ? value.ToString()
                        : DefaultSentryUserId;
                    scope.SetTag(QuaratixSentryUserIdTagName, userId);
                    scope.User = new SentryUser { Id = userId };
                });
            }
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Capped at 100. Starting from 0, the counter reaches the cap after 100 ticks, which
            // is 25 hours.
            if (_currentEventCapacity < MaxEventCapacity)
                _currentEventCapacity++;
        }

        /// <summary>
        /// Sets one scope tag per pair. A later pair with the same key overwrites the earlier
        /// value.
        /// </summary>
        private static void SetSentryTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            foreach (var keyValue in tags)
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag(keyValue.Key, keyValue.Value);
                });
            }
        }
    }
}
