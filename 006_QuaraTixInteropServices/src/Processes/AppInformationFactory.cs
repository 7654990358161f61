/*
 * Picks the IAppInfo that describes a process. Process ID 0 becomes SystemSoundsAppInfo, a
 * packaged process becomes ModernAppInfo, and any other process becomes DesktopAppInfo.
 */
using QuaraTix.Interop.Services.Interfaces.Processes;
using QuaraTix.Interop.Services.Processes.AppInfo;
using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Processes;

public static class AppInformationFactory
{
    public static IAppInfo CreateForProcess(int processId)
    {
        if (processId == 0) return new SystemSoundsAppInfo();

        return Kernel32Helper.IsPackagedProcess(processId)
            ? new ModernAppInfo(processId)
            : new DesktopAppInfo(processId);
    }
}
