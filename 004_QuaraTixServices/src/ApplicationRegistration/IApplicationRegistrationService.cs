/*
 * Declares asynchronous registration and readiness checks: three calls yield a bool, and one
 * yields engine connection information as an App.
 */
using QuaraTix.Models.SubApps;
using System.Threading.Tasks;

namespace QuaraTix.Services.ApplicationRegistration;

public interface IApplicationRegistrationService
{
    Task<bool> RegisterWebServerWithGG(string webServerAddress);

    Task<bool> SendGGAppReady();

    Task<bool> IsEngineReady();

    Task<App> GetEngineConnectionInformationsAsync();
}
