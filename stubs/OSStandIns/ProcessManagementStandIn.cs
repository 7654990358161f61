// Stand-in for the Windows process query calls (IProcessManagementService) on Linux: a handle
// stands for a process id, and the image path of a process is the target of /proc/<pid>/exe.
using System.Collections.Concurrent;
using GG.Interop.Services.ProcessManagement;

namespace OSStandIns;

public class ProcessManagementStandIn : IProcessManagementService
{
    private readonly ConcurrentDictionary<nint, uint> _handles = new();
    private long _lastHandle = 0x4000;

    /// <summary>Returns 0 when there is no such process.</summary>
    public nint OpenProcessForQueryLimitedInformation(uint processId) => Open(processId, 0);

    public bool TryQueryFullProcessImageName(nint processHandle, char[] exePathBuffer, ref uint exePathSize)
    {
        if (!TryGetImagePath(processHandle, out var path) || path.Length >= exePathSize || path.Length >= exePathBuffer.Length)
        {
            return false;
        }
        path.CopyTo(0, exePathBuffer, 0, path.Length);
        exePathBuffer[path.Length] = '\0';
        exePathSize = (uint)path.Length;
        return true;
    }

    /// <summary>Returns -1 (INVALID_HANDLE_VALUE) when there is no such process.</summary>
    public nint CreateModuleSnapshot(uint processId) => Open(processId, -1);

    public bool TryGetFirstModuleExePath(nint snapshotHandle, out string exePath) => TryGetImagePath(snapshotHandle, out exePath);

    public bool IsInvalidHandle(nint handle) => handle == 0 || handle == -1;

    public bool CloseHandle(nint hObject) => _handles.TryRemove(hObject, out _);

    private nint Open(uint processId, nint invalid)
    {
        if (!Directory.Exists($"/proc/{processId}"))
        {
            return invalid;
        }
        var handle = (nint)Interlocked.Increment(ref _lastHandle);
        _handles[handle] = processId;
        return handle;
    }

    private bool TryGetImagePath(nint handle, out string path)
    {
        path = string.Empty;
        try
        {
            path = _handles.TryGetValue(handle, out var processId)
                ? new FileInfo($"/proc/{processId}/exe").LinkTarget ?? string.Empty
                : string.Empty;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
        return path.Length > 0;
    }
}
