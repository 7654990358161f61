/*
 * Builds the process-wide Serilog logger, which writes to the console and sends error events to
 * Sentry, then registers a wrapper of it as ILogger in the shared Unity container. Sentry events
 * are throttled by a capacity counter: each sent event uses one unit, events are dropped at zero,
 * and a shared 15-minute timer returns one unit per tick, up to 100. The UserUuid setter and
 * SetSentryTags write the user and tags into the Sentry scope.
 */
using System.Collections.Generic;
using System.Timers;
using QuaraTix.IoC.UnityRegistration;
using Serilog;
using Serilog.Exceptions;
using Sentry;
using Unity;

namespace QuaraTix.Logging
{
    public class LoggingConfiguration : ILoggingConfiguration
    {
        /// <summary>
        /// Fraction of events that Sentry keeps, so roughly one error in a hundred is sent.
        /// </summary>
        private static readonly float ERROR_SAMPLE_RATE = 0.01f;
        private static readonly int MAX_EVENT_CAPACITY = 100;
        private static readonly string SERILOG_OUTPUT_TEMPLATE = "[{Timestamp:MM/dd/yy HH:mm:ss}] [{Level:u4}] {Message:lj}{NewLine}{Exception}";
        private static readonly string QUARATIX_SENTRY_DSN = "https://YOUR_PUBLIC_KEY@o0.ingest.sentry.io/0";
        private static readonly string QUARATIX_SENTRY_USER_ID_TAG_NAME = "UserId";
        private static readonly string DEFAULT_SENTRY_USER_ID = "Unknown";
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();
        private static readonly Timer _timer = new Timer(900000); // 15 minutes
        private System.Guid _userUuid;
        /// <summary>
        /// Units left for Sentry events. It starts at 50, drops by one per sent event in BeforeSend
        /// and rises by one per timer tick, capped at MAX_EVENT_CAPACITY.
        /// </summary>
        private int _currentEventCapacity = 50;

        public LoggingConfiguration()
        {
            _userUuid = Constants.Configuration.ANONYMOUS_USER_UUID;

            // The timer is static, so each constructed instance adds its own handler, and every
            // instance's counter is refilled on the same ticks.
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (_currentEventCapacity < MAX_EVENT_CAPACITY)
            {
                _currentEventCapacity++;
            }
        }

        public void ConfigureLogging(LogEventLevel logEventLevel, string environment, string applicationVersion, IEnumerable<KeyValuePair<string, string>> tags)
        {
            // The logger itself passes Debug and above, so choosing Verbose still gives Debug as
            // the console floor. Error and Fatal go to standard error.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Console(logEventLevel.ToSerilog(), SERILOG_OUTPUT_TEMPLATE, standardErrorFromLevel: Serilog.Events.LogEventLevel.Error)
                .WriteTo.Sentry(o =>
                {
                    o.AttachStacktrace = true;
                    o.StackTraceMode = StackTraceMode.Enhanced;
                    o.Dsn = QUARATIX_SENTRY_DSN;
                    o.Environment = environment;
                    o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    o.MinimumEventLevel = Serilog.Events.LogEventLevel.Error;
                    o.SampleRate = ERROR_SAMPLE_RATE;
                    o.Release = applicationVersion;
                    o.SendDefaultPii = true;
                    // Example: after 50 events with no tick, capacity is 0 and the next event
                    // returns null, which drops it. One tick later, one more event can go.
                    o.BeforeSend = (sentryEvent) =>
                    {
                        if (_currentEventCapacity <= 0)
                        {
                            return null;
                        }
                        else
                        {
                            _currentEventCapacity--;
                            return sentryEvent;
                        }
                    };
                })
                .Enrich.WithExceptionDetails()
                .CreateLogger();

            SetSentryTags(tags);
            // Resetting here tags the scope with the Unknown user id until a real user is set.
            UserUuid = Constants.Configuration.ANONYMOUS_USER_UUID;

            var logger = new Logger(Log.Logger);
            // NativeLogger resolves this registered instance lazily on its first call.
            _container.RegisterInstance<ILogger>(logger);
        }

        public System.Guid UserUuid
        {
            get => _userUuid;
            set
            {
                _userUuid = value;
                // The anonymous guid maps to the Unknown id and any other guid to its string form.
                // The id goes into both a tag and the scope user.
                SentrySdk.ConfigureScope(scope =>
                {
                    string id;
                    if (value != Constants.Configuration.ANONYMOUS_USER_UUID)
                    {
                        id = value.ToString();
                    }
                    else
                    {
                        id = DEFAULT_SENTRY_USER_ID;
                    }
                    scope.SetTag(QUARATIX_SENTRY_USER_ID_TAG_NAME, id);
                    scope.User = new User
                    {
                        Id = id
                    };
                });
            }
        }

        private static void SetSentryTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            // A null sequence throws here, and a repeated key leaves the last value as the tag.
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
