/*
 * Contract for building the application's Logger from environment, debug flag, log folder and
 * version strings.
 */
using GG.Logging.Loggers;
using GG.Models.ApplicationConfiguration;

namespace GG.Logging.Configuration;

public interface ILoggingConfiguration
{
    Logger CreateLogger(
        Env environment,
        bool enableDebugLog,
        string logsPath,
        string appVersion,
        string assemblyVersion);
}
