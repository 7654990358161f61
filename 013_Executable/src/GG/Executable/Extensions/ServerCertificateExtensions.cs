/*
 * Creates one ServerCertificateService with the given logger, registers that instance as a
 * singleton, and returns it for immediate use.
 */
using GG.Services.HttpClients;

using Microsoft.Extensions.DependencyInjection;

using SteelSeries.GG.Logging;

namespace GG.Executable.Extensions;

internal static class ServerCertificateExtensions
{
    public static IServerCertificateService AddServerCertificateService(this IServiceCollection services, ILogger logger)
    {
        var serverCertificateService = new ServerCertificateService(logger);
        services.AddSingleton<IServerCertificateService>(serverCertificateService);

        return serverCertificateService;
    }
}
