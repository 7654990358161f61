/*
 * Reads the running OS version once, at construction, through the ntdll proxy's RtlGetVersion,
 * stores it in Version and logs it as major.minor.build. The read goes through an unmanaged buffer
 * that is copied into the managed struct. On a non-success status or any exception, the default
 * struct is returned instead, so Version then holds zeros rather than the constructor throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using QuaraTix.Interop.Services.Interfaces.WindowsAPI;
using QuaraTix.Interop.Services.WindowsAPI;
using QuaraTix.Logging;

using static QuaraTix.Interop.Services.WindowsAPI.Constants;

namespace QuaraTix.Interop.Services.OsVersion;

public class WindowsVersion : IWindowsVersion
{
    private readonly INtDllProxy _ntDllProxy;
    public WindowsVersion(INtDllProxy ntDllProxy, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);
        _ntDllProxy = ntDllProxy ?? throw new ArgumentNullException(nameof(ntDllProxy));
        Version = GetWindowsVersion();
        logger.Information($"Get Windows API for : {Version.DwMajorVersion}.{Version.DwMinorVersion}.{Version.DwBuildNumber}");
    }

    public RtlOsVersionInfoEx Version { get; private set; }

    internal RtlOsVersionInfoEx GetWindowsVersion()
    {
        RtlOsVersionInfoEx osVersionInfo = new();
        // Starts at zero so that if AllocHGlobal throws, FreeHGlobal in the finally block gets
        // zero, which it ignores.
        nint ptr = 0;
        try
        {
            ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RtlOsVersionInfoEx)));
            NTSTATUS result = _ntDllProxy.RtlGetVersion(ref ptr);
            if (result == NTSTATUS.STATUS_SUCCESS)
            {
                // The struct is copied only on STATUS_SUCCESS; otherwise the default struct
                // created above is returned.
                osVersionInfo = Marshal.PtrToStructure<RtlOsVersionInfoEx>(ptr);
            }
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return osVersionInfo;
    }
}
