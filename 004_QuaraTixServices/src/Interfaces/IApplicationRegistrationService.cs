/*
 * Declares asynchronous steps for registering a web server address, sending a ready signal,
 * checking engine readiness and fetching engine connection details as an App.
 */
using QuaraTix.Models.SubApps;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface IApplicationRegistrationService
    {
        Task<bool> RegisterWebServerWithGG(string webServerAddress);
        Task<bool> SendGGAppReady();
        Task<bool> IsEngineReady();
        Task<App> GetEngineConnectionInformationsAsync();
    }
}
