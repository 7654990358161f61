/*
 * Builds the process-wide Serilog pipeline and wraps it in a Logger. The pipeline has console
 * output whose template depends on the environment, Sentry reporting for errors, a rolling
 * error-log file and an optional debug-log file. CreateLogger assigns the result to
 * Serilog.Log.Logger, so CloseLog flushes whichever logger was created last. Sentry sends draw on
 * a shared budget: the before-send callback spends one unit per event, and a static 15-minute
 * timer refills one unit per tick up to the cap. The Windows console helpers attach to or release
 * the parent console separately from the logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using Timer = System.Timers.Timer;
using GG.Logging.Events;
using GG.Logging.Loggers;
using GG.Models.ApplicationConfiguration;
using GG.Models.Extensions;
using GG.Models.Logger;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Exceptions;
using Serilog.Formatting;
using Serilog.Sinks.File;
using Serilog.Templates;

namespace GG.Logging.Configuration;

[ExcludeFromCodeCoverage]
public partial class LoggingConfiguration : ILoggingConfiguration
{
    private static readonly string s_errorLog = "gg-errorlog.txt";
    private static readonly string s_debugLog = "gg-debuglog.txt";
    /// <summary>
    /// 900000 ms is 15 minutes, and each tick returns one unit to the Sentry event budget; being
    /// static, the timer is shared by every instance, and each constructor adds another handler to
    /// it.
    /// </summary>
    private static readonly Timer s_timer = new Timer(900000D);
    private const float PRODUCTION_ERROR_SAMPLE_RATE = 0.01f;
    private const float DEV_STAGING_ERROR_SAMPLE_RATE = 1.00f;
    /// <summary>
    /// Sub-app prefixes read the AppName and SubAppColor properties that Logger attaches; the
    /// log-file form leaves out the color.
    /// </summary>
    private const string SUBAPP_LOGFILE_PREFIX_TEMPLATE = " {AppName}";
    private const string SUBAPP_CONSOLE_PREFIX_TEMPLATE = "{SubAppColor} {AppName}";
    private const string GGEZ_PREFIX_TEMPLATE = " GGEZ       [{@t:MM/dd/yy HH:mm:ss}] [{@l:u4}] ";
    private const string SERILOG_MESSAGE_TEMPLATE = "{@m}\n{@x}";
    private const string GGEZ_SENTRY_DSN = "https://00000000000000000000000000000000@o0.ingest.sentry.io/0";
    private const int MAX_EVENT_CAPACITY = 100;

    /// <summary>
    /// Error and Fatal messages are wrapped in red followed by a color reset, while all other
    /// levels only reset the color; in each branch isSubApp chooses between the sub-app prefix and
    /// the main-app prefix.
    /// </summary>
    private readonly ExpressionTemplate _developmentConsoleTemplate =
        new(@$"{{#if @l = 'Error'}}{{#if isSubApp = true}}{SUBAPP_CONSOLE_PREFIX_TEMPLATE}{{#else}}{GGEZ_PREFIX_TEMPLATE}{{#end}}{ConsoleColors.Red.StringValue()}{SERILOG_MESSAGE_TEMPLATE}{ConsoleColors.Reset.StringValue()}"
            + @$"{{#else if @l = 'Fatal'}}{{#if isSubApp = true}}{SUBAPP_CONSOLE_PREFIX_TEMPLATE}{{#else}}{GGEZ_PREFIX_TEMPLATE}{{#end}}{ConsoleColors.Red.StringValue()}{SERILOG_MESSAGE_TEMPLATE}{ConsoleColors.Reset.StringValue()}"
            + @$"{{#else}}{{#if isSubApp = true}}{SUBAPP_CONSOLE_PREFIX_TEMPLATE}{{#else}}{GGEZ_PREFIX_TEMPLATE}{{#end}}{ConsoleColors.Reset.StringValue()}{SERILOG_MESSAGE_TEMPLATE}{{#end}}");

    /// <summary>
    /// Colorless template, used for the non-development console and for both log files.
    /// </summary>
    private readonly ExpressionTemplate _productionConsoleTemplate =
        new(@$"{{#if isSubApp = true}}{SUBAPP_LOGFILE_PREFIX_TEMPLATE}{{#else}}{GGEZ_PREFIX_TEMPLATE}{{#end}}{SERILOG_MESSAGE_TEMPLATE}");

    /// <summary>
    /// Sentry send budget, starting at 50 out of a maximum of 100; it is decremented per event sent
    /// and incremented per timer tick.
    /// </summary>
    private int _currentEventCapacity = MAX_EVENT_CAPACITY / 2;

    /// <summary>
    /// Hooks this instance into the shared timer and starts it, so the budget refill runs from
    /// construction, before any logger exists.
    /// </summary>
    public LoggingConfiguration()
    {
        s_timer.Elapsed += OnTimedEvent;
        s_timer.Enabled = true;
    }

    public Logger CreateLogger(
        Env environment,
        bool enableDebugLog,
        string logsPath,
        string appVersion,
        string assemblyVersion)
    {
        string errorLogPath = Path.Combine(logsPath, s_errorLog);
        string debugLogPath = Path.Combine(logsPath, s_debugLog);

        // MinimumLevel.Debug admits Debug and above, and each sink filters further. The console
        // takes Information and above, or Debug when the debug log is enabled, and sends Error and
        // Fatal to standard error.
        Serilog.LoggerConfiguration loggerConfiguration = new Serilog.LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(
                (ITextFormatter)(environment == Env.Development ? _developmentConsoleTemplate : _productionConsoleTemplate),
                restrictedToMinimumLevel: GetLogEventLevel(enableDebugLog).ToSerilog(),
                standardErrorFromLevel: Serilog.Events.LogEventLevel.Error)
            .Enrich.WithExceptionDetails()
            .Enrich.WithProperty("GGEZVersion", assemblyVersion)
            .WriteTo.Sentry(o =>
            {
                o.AttachStacktrace = true;
                o.StackTraceMode = StackTraceMode.Enhanced;
                o.Dsn = GGEZ_SENTRY_DSN;
                // Lower-cased enum name, e.g. Env.Staging becomes staging.
                o.Environment = environment.ToString().ToLower();
                // Debug and above are kept as breadcrumbs attached to later events; only Error and
                // above are sent as Sentry events.
                o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                o.MinimumEventLevel = Serilog.Events.LogEventLevel.Error;
                o.SampleRate = GetSampleRateByEnv(environment);
                o.Release = appVersion;
                o.SendDefaultPii = false;

                o.SetBeforeSend((sentryEvent, _) =>
                {
                    // Events carrying the IgnoreSentry key, which Logger.Error attaches, are
                    // dropped without spending budget.
                    if (sentryEvent.Extra.ContainsKey("IgnoreSentry"))
                    {
                        return null;
                    }
                    // At zero budget, events are dropped until the timer refills it; starting from
                    // 50, a 51st event in quick succession is discarded.
                    if (_currentEventCapacity <= 0)
                    {
                        return null;
                    }
                    _currentEventCapacity--;
                    return sentryEvent;
                });
            })
            .WriteTo.Logger(l => l
                .WriteTo
                .File(
                    _productionConsoleTemplate,
                    path: errorLogPath,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information,
                    rollingInterval: RollingInterval.Infinite,
                    retainedFileCountLimit: 2,
                    rollOnFileSizeLimit: true,
                    fileSizeLimitBytes: 1024 * 1024 * 20
                ),
                restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose);

        // The debug file takes Debug and above, while the error file takes Information and above.
        // Both roll only by size, at 20 MiB (20,971,520 bytes), and keep two files.
        if (enableDebugLog)
        {
            loggerConfiguration = loggerConfiguration
                .WriteTo.Logger(l => l
                    .WriteTo
                    .File(
                        _productionConsoleTemplate,
                        path: debugLogPath,
                        restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Debug,
                        rollingInterval: RollingInterval.Infinite,
                        retainedFileCountLimit: 2,
                        rollOnFileSizeLimit: true,
                        fileSizeLimitBytes: 1024 * 1024 * 20
                    ),
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose);
        }

        // Replaces the global Serilog logger, so a repeated call redirects every Serilog.Log user
        // to the newest pipeline.
        Serilog.Log.Logger = loggerConfiguration.CreateLogger();

        return new Logger(Serilog.Log.Logger);
    }

    /// <summary>
    /// Windows console API imports, called only behind OperatingSystem.IsWindows checks.
    /// </summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static partial void AttachConsole(uint dwProcessId);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static partial void FreeConsole();

    /// <summary>
    /// uint.MaxValue is ATTACH_PARENT_PROCESS, attaching to the console of the launching process.
    /// Other systems have no kernel32 console to attach: the process keeps the one it has.
    /// </summary>
    public static void InitializeConsole()
    {
        if (OperatingSystem.IsWindows()) AttachConsole(uint.MaxValue);
    }

    public static void ReleaseConsole()
    {
        // Detaches the process from its console on Windows; on other systems this does nothing.
        if (OperatingSystem.IsWindows()) FreeConsole();
    }

    private void OnTimedEvent(
        object source,
        ElapsedEventArgs e)
    {
        // Caps the refill at MAX_EVENT_CAPACITY, so an idle period builds a budget of at most 100
        // events.
        if (_currentEventCapacity < MAX_EVENT_CAPACITY)
        {
            _currentEventCapacity++;
        }
    }

    /// <summary>
    /// Console threshold: Debug when the debug log is enabled, otherwise Information.
    /// </summary>
    private static LogEventLevel GetLogEventLevel(
        bool enableDebugLog)
    {
        if (enableDebugLog)
        {
            return LogEventLevel.Debug;
        }
        else
        {
            return LogEventLevel.Information;
        }
    }

    private static float GetSampleRateByEnv(
        Env env)
    {
        // Production keeps 1% of errors, Development and Staging keep all of them, and any other
        // Env value falls back to the production rate.
        switch (env)
        {
            case Env.Production:
                return PRODUCTION_ERROR_SAMPLE_RATE;
            case Env.Development:
            case Env.Staging:
                return DEV_STAGING_ERROR_SAMPLE_RATE;
            default:
                return PRODUCTION_ERROR_SAMPLE_RATE;
        }
    }

    /// <summary>
    /// Flushes and disposes the global logger set by CreateLogger; call it at shutdown so pending
    /// file and Sentry output is written.
    /// </summary>
    public static void CloseLog() => Serilog.Log.CloseAndFlush();
}
