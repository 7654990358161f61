// Stand-ins for small Windows system calls on other systems. WindowsVersionStandIn (IWindowsVersion)
// gives this system's version numbers in the structure RtlGetVersion fills; WindowsUtilityStandIn
// (IWindowsUtilityService) gives the last error of a platform call, as on Windows.
using System.Runtime.InteropServices;
using GG.Interop.Services.Version;
using GG.Interop.Services.WindowsAPI;
using GG.Interop.Services.WindowsUtility;

namespace OSStandIns;

public class WindowsVersionStandIn : IWindowsVersion
{
    public int RtlGetVersion(out Ntdll.RtlOsVersionInfo lpVersionInformation)
    {
        var version = Environment.OSVersion.Version;
        lpVersionInformation = new Ntdll.RtlOsVersionInfo
        {
            DwOSVersionInfoSize = (uint)Marshal.SizeOf<Ntdll.RtlOsVersionInfo>(),
            DwMajorVersion = (uint)Math.Max(version.Major, 0),
            DwMinorVersion = (uint)Math.Max(version.Minor, 0),
            DwBuildNumber = (uint)Math.Max(version.Build, 0),
            DwPlatformId = (uint)Environment.OSVersion.Platform,
            SzCSDVersion = string.Empty,
        };
        return 0;
    }
}

public class WindowsUtilityStandIn : IWindowsUtilityService
{
    public int GetLastWin32Error() => Marshal.GetLastPInvokeError();
}
