// Stand-in for ntdll's RtlGetVersion, which this machine lacks: it fills the version block that
// WindowsVersion hands it from the running system's version, as the Windows call fills it from the
// kernel.
using System.Runtime.InteropServices;
using QuaraTix.Interop.Services.Interfaces.WindowsAPI;
using QuaraTix.Interop.Services.WindowsAPI;
using static QuaraTix.Interop.Services.WindowsAPI.Constants;

namespace WindowsAudio.StandIns;

public class NtDllStandIn : INtDllProxy
{
    public NTSTATUS RtlGetVersion(ref nint versionInformation)
    {
        var system = Environment.OSVersion;
        var version = new RtlOsVersionInfoEx
        {
            DwOSVersionInfoSize = (uint)Marshal.SizeOf<RtlOsVersionInfoEx>(),
            DwMajorVersion = (uint)system.Version.Major,
            DwMinorVersion = (uint)system.Version.Minor,
            DwBuildNumber = (uint)Math.Max(system.Version.Build, 0),
            DwPlatformId = (uint)system.Platform,
            SzCSDVersion = system.ServicePack
        };
        Marshal.StructureToPtr(version, versionInformation, false);
        return NTSTATUS.STATUS_SUCCESS;
    }
}
