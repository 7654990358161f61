/*
 * Converts the library's own level enum into Serilog's level enum, so callers do not need to
 * reference Serilog types.
 */
using System;

namespace QuaraTix.Logging
{
    public static class LogEventLevelExtensions
    {
        /// <summary>
        /// Each member maps to the Serilog member of the same name. A value outside the declared
        /// members, such as an integer 42 cast to the enum, throws ArgumentOutOfRangeException.
        /// </summary>
        public static Serilog.Events.LogEventLevel ToSerilog(this LogEventLevel value) => value switch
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
