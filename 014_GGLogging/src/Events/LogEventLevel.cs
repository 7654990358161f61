/*
 * Library-neutral log levels and their one-to-one mapping onto Serilog's levels, declared in the
 * same order.
 */
using System;

namespace GG.Logging.Events;

public enum LogEventLevel
{
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}

public static class LogEventLevelExtensions
{
    public static Serilog.Events.LogEventLevel ToSerilog(this LogEventLevel value)
    {
        // Each named member maps to the Serilog level of the same name; a cast value outside them,
        // such as (LogEventLevel)6, throws ArgumentOutOfRangeException.
        return value switch
        {
            LogEventLevel.Verbose => Serilog.Events.LogEventLevel.Verbose,
            LogEventLevel.Debug => Serilog.Events.LogEventLevel.Debug,
            LogEventLevel.Information => Serilog.Events.LogEventLevel.Information,
            LogEventLevel.Warning => Serilog.Events.LogEventLevel.Warning,
            LogEventLevel.Error => Serilog.Events.LogEventLevel.Error,
            LogEventLevel.Fatal => Serilog.Events.LogEventLevel.Fatal,
            _ => throw new ArgumentOutOfRangeException(nameof(value), $"Unknown value: {value}")
        };
    }
}
