/*
 * Abstracts finding a process's executable path: query the image name from an opened process, or
 * read the first entry of a module snapshot, then close each handle.
 */
using System;

namespace GG.Interop.Services.ProcessManagement;

public interface IProcessManagementService
{
    IntPtr OpenProcessForQueryLimitedInformation(uint processId);
    bool TryQueryFullProcessImageName(IntPtr processHandle, char[] exePathBuffer, ref uint exePathSize);
    IntPtr CreateModuleSnapshot(uint processId);
    bool TryGetFirstModuleExePath(IntPtr snapshotHandle, out string exePath);
    bool IsInvalidHandle(IntPtr handle);
    bool CloseHandle(IntPtr hObject);
}
