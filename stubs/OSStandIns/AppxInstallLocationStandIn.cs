// Stand-in for the install locations of Windows app packages (APPX), which GG reads through WinRT's
// PackageManager on Windows. Other systems have no such packages: the list is empty.
using GG.Services.AppWindowParser;

namespace OSStandIns;

public class AppxInstallLocationStandIn : IAppxInstallLocationService
{
    public IEnumerable<string> GetAppxInstallLocations() => [];
}
