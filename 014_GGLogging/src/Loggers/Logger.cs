/*
 * Wraps a Serilog logger and adds sub-app logging that tags each message with the properties the
 * configured templates read: AppName, SubAppColor and isSubApp.
 */
using System;
using GG.Models.Logger;
using SteelSeries.GG.Logging;
using GG.Models.Extensions;
using ILOGGER = Serilog.ILogger;

namespace GG.Logging.Loggers;

public class Logger : SteelSeries.GG.Logging.Logger, ISubAppLogger
{
    private readonly ILOGGER _logger;
    private const int MAX_APP_NAME_LENGTH = 11;

    public Logger(ILOGGER logger) : base(logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Information(ConsoleColors consoleColor, string appName, string message)
    {
        // Pads, truncates to exactly 11 characters and upper-cases, e.g. mixer becomes MIXER plus
        // six spaces and VeryLongAppName becomes VERYLONGAPP; appName must not be null, since
        // PadRight runs before any check.
        var paddedAppName = appName.PadRight(MAX_APP_NAME_LENGTH, ' ').Substring(0, MAX_APP_NAME_LENGTH).ToUpper();
        // An empty name yields eleven spaces and false, so the templates fall back to the main-app
        // prefix.
        var isSubApp = !string.IsNullOrEmpty(appName);
        _logger
            .ForContext("AppName", paddedAppName)
            .ForContext("SubAppColor", consoleColor.StringValue())
            .ForContext("isSubApp", isSubApp)
            .Information(message);
    }

    public void Error(ConsoleColors consoleColor, string appName, string message)
    {
        var paddedAppName = appName.PadRight(MAX_APP_NAME_LENGTH, ' ').Substring(0, MAX_APP_NAME_LENGTH).ToUpper();
        var isSubApp = !string.IsNullOrEmpty(appName);
        _logger
            .ForContext("AppName", paddedAppName)
            .ForContext("SubAppColor", consoleColor.StringValue())
            .ForContext("isSubApp", isSubApp)
            .ForContext("IgnoreSentry", true)
            .Error(message);
    }
}
