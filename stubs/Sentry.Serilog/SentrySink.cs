// Stand-in for the Sentry.Serilog package, which is not served: the members that QuaraTix.Logging
// and GG.Logging call. Log events at or above MinimumEventLevel are handed to the served Sentry SDK
// as events, those at or above MinimumBreadcrumbLevel as breadcrumbs. The SDK is not initialized
// here (the programs carry no usable DSN), so it keeps nothing and sends nothing off the machine.
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configureOptions)
        {
            var options = new SentrySerilogOptions();
            configureOptions?.Invoke(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }

    public sealed class SentrySink : ILogEventSink
    {
        private readonly SentrySerilogOptions _options;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= _options.MinimumEventLevel)
            {
                var sentryEvent = new SentryEvent(logEvent.Exception)
                {
                    Level = ToSentryLevel(logEvent.Level),
                    Message = new SentryMessage { Formatted = message, Message = logEvent.MessageTemplate.Text },
                };
                foreach (var property in logEvent.Properties)
                {
                    sentryEvent.SetExtra(property.Key, property.Value.ToString());
                }
                SentrySdk.CaptureEvent(sentryEvent);
            }
            else if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: ToBreadcrumbLevel(logEvent.Level));
            }
        }

        private static SentryLevel ToSentryLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => SentryLevel.Fatal,
            LogEventLevel.Error => SentryLevel.Error,
            LogEventLevel.Warning => SentryLevel.Warning,
            LogEventLevel.Information => SentryLevel.Info,
            _ => SentryLevel.Debug,
        };

        private static BreadcrumbLevel ToBreadcrumbLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => BreadcrumbLevel.Fatal,
            LogEventLevel.Error => BreadcrumbLevel.Error,
            LogEventLevel.Warning => BreadcrumbLevel.Warning,
            LogEventLevel.Information => BreadcrumbLevel.Info,
            _ => BreadcrumbLevel.Debug,
        };
    }
}
