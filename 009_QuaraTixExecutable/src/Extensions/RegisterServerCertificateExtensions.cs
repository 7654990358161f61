/*
 * Sets up server certificate validation. A chain status validator and a validation service are
 * built, and the service uses that validator, the logger and the application configuration. Both
 * are registered as singleton instances, and the validation service is returned to the caller.
 */
using QuaraTix.Logging;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.HttpClients.RegisterServerCertificates;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraTix.Executable.Extensions;

internal static class RegisterServerCertificateExtensions
{
    public static ICertificateValidationService AddRegisterServerCertificateService(this IServiceCollection services, ILogger logger, IApplicationConfigurationService applicationConfigurationService)
    {
        var certificateChainStatusValidator = new CertificateChainStatusValidator(logger);
        services.AddSingleton<ICertificateChainStatusValidator>(certificateChainStatusValidator);

        // The validator passed here is the instance registered above, so the container and this
        // service share one validator.
        var certificateValidationService = new CertificateValidationService(certificateChainStatusValidator, logger, applicationConfigurationService);
        services.AddSingleton<ICertificateValidationService>(certificateValidationService);

        return certificateValidationService;
    }
}
