/*
 * Clears the update folder, and checks asynchronously with optional integer progress, returning an
 * installer path plus metadata.
 */
using GG.Models.AppUpdate;

namespace GG.Services.AppUpdate;

public interface IUpdateDownloadService
{
    void ClearUpdateFolder();

    Task<(string InstallerPath, AppUpdateMetadata metadata)> CheckForUpdates(IProgress<int>? progress = null);
}
