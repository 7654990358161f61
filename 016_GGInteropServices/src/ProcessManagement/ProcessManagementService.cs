/*
 * Resolves a process's executable path through Kernel32, either by querying the image name on a
 * limited-rights handle or from the first entry of a module snapshot.
 */
using GG.Interop.Services.WindowsAPI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.ProcessManagement;

/// <summary>
/// ProcessManagement service implementation that wraps Windows APIs for process management operations.
/// Excluded from code coverage as it's a thin wrapper around Windows interop calls.
/// </summary>
[ExcludeFromCodeCoverage]
public class ProcessManagementService : IProcessManagementService
{
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const uint Th32csSnapModule = 0x00000008;
    private const uint Th32csSnapModule32 = 0x00000010;

    private static readonly IntPtr s_invalidHandleValue = new IntPtr(-1);

    public IntPtr OpenProcessForQueryLimitedInformation(uint processId)
    {
        return Kernel32.OpenProcess(ProcessQueryLimitedInformation, false, processId);
    }

    public bool TryQueryFullProcessImageName(IntPtr processHandle, char[] exePathBuffer, ref uint exePathSize)
    {
        // Flag 0 asks for a Win32-style path. exePathSize goes in as the buffer length in
        // characters and comes back as the number of characters written.
        return Kernel32.QueryFullProcessImageNameW(processHandle, 0, exePathBuffer, ref exePathSize);
    }

    public IntPtr CreateModuleSnapshot(uint processId)
    {
        // Both module flags are combined so that 32-bit modules are also listed when the call runs
        // in a 64-bit process.
        return Kernel32.CreateToolhelp32Snapshot(Th32csSnapModule | Th32csSnapModule32, processId);
    }

    public bool TryGetFirstModuleExePath(IntPtr snapshotHandle, out string exePath)
    {
        var moduleEntry = new Kernel32.ModuleEntry32
        {
            DwSize = (uint)Marshal.SizeOf<Kernel32.ModuleEntry32>()
        };

        var result = Kernel32.Module32First(snapshotHandle, ref moduleEntry);
        exePath = result ? moduleEntry.SzExePath ?? string.Empty : string.Empty;
        return result;
    }

    public bool IsInvalidHandle(IntPtr handle)
    {
        // Zero and -1 both count as invalid, because OpenProcess returns zero on failure while
        // CreateToolhelp32Snapshot returns -1.
        return handle == IntPtr.Zero || handle == s_invalidHandleValue;
    }

    public bool CloseHandle(IntPtr hObject)
    {
        return Kernel32.CloseHandle(hObject);
    }
}
