/*
 * Declares one async operation with no parameters that yields a nullable string.
 */
namespace GG.Services.AppUpdate;

public interface IAppUpdateService
{
    Task<string?> DownloadAndValidateUpdate();
}
