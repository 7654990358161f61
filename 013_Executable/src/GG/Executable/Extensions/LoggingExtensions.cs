/*
 * Creates the logging configuration and logger from the application's environment, version info,
 * debug flag and log folder. Registers them as singletons, with the same logger exposed both
 * through AddLogger and as ISubAppLogger. The logger is also returned so the caller can use it
 * directly.
 */
using System.Diagnostics.CodeAnalysis;

using GG.Logging.Configuration;
using GG.Logging.Loggers;
using GG.Services;
using GG.Services.ApplicationConfiguration;

using Microsoft.Extensions.DependencyInjection;

using SteelSeries.GG.Logging;

namespace GG.Executable.Extensions;

[ExcludeFromCodeCoverage]
internal static class LoggingExtensions
{
    internal static ILogger AddGGLogging(
        this IServiceCollection services,
        IApplicationConfigurationService applicationConfigurationService,
        bool enableDebugLog,
        string logsPath)
    {
        var logging = new LoggingConfiguration();
        services.AddSingleton<ILoggingConfiguration>(logging);
        var logger = logging.CreateLogger(
            applicationConfigurationService.Environment,
            enableDebugLog,
            logsPath,
            applicationConfigurationService.AppVersion.ToString(),
            applicationConfigurationService.AssemblyVersion
        );
        services.AddLogger(logger);
        services.AddSingleton<ISubAppLogger>(logger);

        return logger;
    }
}
