/*
 * Builds the application configuration service from the supplied configuration and registers that
 * instance as a singleton for dependency injection.
 */
using QuaraTix.Services.ApplicationConfiguration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraTix.Executable.Extensions;

internal static class ApplicationConfigurationExtensions
{
    public static IApplicationConfigurationService AddSonarApplicationConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        var service = new ApplicationConfigurationService(configuration);
        services.AddSingleton<IApplicationConfigurationService>(service);
        
        // Returning the same instance lets setup code use it right away without resolving it from
        // the container.
        return service;
    }
}
