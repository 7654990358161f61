/*
 * Severity levels from least to most severe, which ToSerilog converts to Serilog's levels.
 */
namespace QuaraTix.Logging
{
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
