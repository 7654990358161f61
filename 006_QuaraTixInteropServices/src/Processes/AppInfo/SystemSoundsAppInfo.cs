/*
 * App info for system sounds, whose display name is always empty.
 */
using QuaraTix.Interop.Services.Interfaces.Processes;

namespace QuaraTix.Interop.Services.Processes.AppInfo;
public class SystemSoundsAppInfo : IAppInfo
{
    public string DisplayName { get => string.Empty; }
}
