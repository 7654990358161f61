/*
 * Maps the program's severity enum onto Serilog's, which sets the console sink's minimum level.
 */
using System;

namespace QuaraTix.Logging
{
    internal static class SerilogConversion
    {
        public static Serilog.Events.LogEventLevel ToSerilog(this LogEventLevel value)
        {
            // Each defined value maps to the Serilog level of the same name. A cast integer
            // outside the enum, such as (LogEventLevel)6, throws ArgumentOutOfRangeException.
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
}
