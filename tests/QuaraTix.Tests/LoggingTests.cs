/*
 * Checks that a logger from LoggingConfiguration writes the begin and end lines of a TimeAnalysis
 * scope to the console only when time analysis is enabled, while ordinary lines are written either
 * way.
 */
using QuaraTix.Logging;

namespace QuaraTix.Tests;

public class LoggingTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CreateLogger_writes_the_begin_and_end_lines_of_a_TimeAnalysis_scope_only_when_enabled(bool isTimeAnalysisEnabled)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // The logger writes to the console, so stdout is captured here and restored in finally so
        // that later tests still print.
        Console.SetOut(output);
        try
        {
            var logger = new LoggingConfiguration().CreateLogger(LogEventLevel.Debug, "test", "1.0", isTimeAnalysisEnabled, []);
            using (logger.TimeAnalysis("Startup"))
            {
                logger.Information("inside");
            }
        }
        finally
        {
            Console.SetOut(console);
        }

        var text = output.ToString();
        Assert.Contains("inside", text);
        Assert.Equal(isTimeAnalysisEnabled, text.Contains("[TimeAnalysis] begin of method Startup"));
        Assert.Equal(isTimeAnalysisEnabled, text.Contains("[TimeAnalysis] end of method Startup"));
    }
}
