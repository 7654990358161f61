/*
 * Translates this namespace's LogEventLevel into Serilog's level of the same name, as an extension
 * method, so each of the six named levels maps one to one.
 */
using System;
using ILogLevel = QuaraTix.Logging.LogEventLevel;
using SerilogLevel = Serilog.Events.LogEventLevel;

namespace QuaraTix.Logging
{
    internal static class SerilogConversion
    {
        public static SerilogLevel ToSerilog(this ILogLevel value)
        {
            switch (value)
            {
                case ILogLevel.Verbose: return SerilogLevel.Verbose;
                case ILogLevel.Debug: return SerilogLevel.Debug;
                case ILogLevel.Information: return SerilogLevel.Information;
                case ILogLevel.Warning: return SerilogLevel.Warning;
                case ILogLevel.Error: return SerilogLevel.Error;
                case ILogLevel.Fatal: return SerilogLevel.Fatal;
                // An undefined value, such as an arbitrary integer cast to the enum, throws here
                // instead of falling back to some default Serilog level.
                default: throw new ArgumentOutOfRangeException(nameof(value), $"Unknown value: {value}");
            }
        }
    }
}
