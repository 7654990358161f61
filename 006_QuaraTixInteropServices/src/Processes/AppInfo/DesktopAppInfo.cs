/*
 * Finds a display name for a process that is not packaged. It first asks the shell for the
 * process's application ID and that ID's display name. If that step fails or yields nothing
 * usable, it uses the process's main window title instead.
 */
using QuaraTix.Interop.Services.Interfaces.Processes;
using QuaraTix.Interop.Services.WindowsAPI;
using System.Diagnostics;

namespace QuaraTix.Interop.Services.Processes.AppInfo;

public class DesktopAppInfo : IAppInfo
{
    public string? DisplayName { get; }

    public DesktopAppInfo(int processId)
    {
        try
        {
            IApplicationResolver resolver = (IApplicationResolver)new ApplicationResolver();

            resolver.GetAppIDForProcess((uint) processId, out var appId, out _, out _, out _);

            DisplayName = Shell32Helper.GetItemDisplayName(appId);
        }
        catch
        {
            /* ignored */
        }

        // A whitespace-only name counts as missing. Both steps swallow every exception, so
        // DisplayName can stay null.
        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            try
            {
                using var process = Process.GetProcessById(processId);

                DisplayName = process.MainWindowTitle;
            }
            catch
            {
                /* ignored */
            }
        }
    }
}
