/*
 * Creates a production logger that writes into a new temporary folder, logs an info message, a
 * debug message and a tagged, coloured info message, then closes the log and reads both files. The
 * error log must hold the info lines only, while the debug log also holds the debug line.
 */
using GG.Logging.Configuration;
using GG.Models.ApplicationConfiguration;
using GG.Models.Logger;

namespace GG.Tests;

public class LoggingTests
{
    [Fact]
    public void The_logger_writes_messages_as_given_to_the_log_files_by_level()
    {
        var logsPath = Path.Combine(Path.GetTempPath(), "gg-tests-" + Guid.NewGuid());
        var logger = new LoggingConfiguration().CreateLogger(Env.Production, true, logsPath, "1.0.0", "1.0.0.0");

        // The braces in the message must come out as written.
        logger.Information("settings {\"locale\":\"en\"} loaded");
        logger.Debug("debug detail");
        logger.Information(ConsoleColors.Blue, "hub", "hub started");
        // The log is closed before reading, so both files are complete.
        LoggingConfiguration.CloseLog();

        var errorLog = File.ReadAllText(Path.Combine(logsPath, "gg-errorlog.txt"));
        var debugLog = File.ReadAllText(Path.Combine(logsPath, "gg-debuglog.txt"));
        Assert.Contains("[INFO] settings {\"locale\":\"en\"} loaded", errorLog);
        // The tag is written in upper case and padded to a fixed width before the message.
        Assert.Contains(" HUB        hub started", errorLog);
        Assert.DoesNotContain("debug detail", errorLog);
        Assert.Contains("debug detail", debugLog);
    }
}
