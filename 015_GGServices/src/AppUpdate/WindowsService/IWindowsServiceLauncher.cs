/*
 * Starts an installer through an update service, given an updater path, a checksum and flags.
 */
using GG.Models.AppUpdate.WindowsService;

namespace GG.Services.AppUpdate.WindowsService;

public interface IWindowsServiceLauncher
{
    void LaunchInstallerWithUpdateService(string updaterPath, string checksum, UpdateServiceFlags flags);
}
