// Stand-ins for the Windows file and volume calls on other systems.
// WinIOStandIn (IWinIOService): CreateFile opens no file; its handle stands for the path, and
// DeviceIoControl(FSCTL_GET_REPARSE_POINT) answers for a symbolic link with a reparse buffer tagged
// IO_REPARSE_TAG_SYMLINK whose data is the link's target (UTF-16), and fails for anything else, as
// Windows does for a file that is no reparse point.
// VolumeManagementStandIn (IVolumeManagementService): there are no Windows volumes, nor the packaged
// apps that are looked up through them, so no volumes and no file identities are found.
using System.Collections.Concurrent;
using System.Text;
using GG.Interop.Services.VolumeManagement;
using GG.Interop.Services.WinIO;
using Microsoft.Win32.SafeHandles;

namespace OSStandIns;

public class WinIOStandIn : IWinIOService
{
    private const uint FSCTL_GET_REPARSE_POINT = 0x000900A8;
    private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

    private readonly ConcurrentDictionary<nint, string> _paths = new();
    private long _lastHandle = 0x5000;

    /// <summary>Returns an invalid handle when nothing is at the path.</summary>
    public SafeFileHandle CreateFile(string filename, uint access, uint share, nint securityAttributes, uint creationDisposition, uint flagsAndAttributes, nint templateFile)
    {
        var info = new FileInfo(filename);
        if (!info.Exists && !Directory.Exists(filename) && info.LinkTarget is null)
        {
            return new SafeFileHandle(-1, ownsHandle: false);
        }
        var handle = (nint)Interlocked.Increment(ref _lastHandle);
        _paths[handle] = filename;
        return new SafeFileHandle(handle, ownsHandle: false);
    }

    public bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, in byte[] InBuffer, uint nInBufferSize, out byte[] OutBuffer, out uint nOutBufferSize, ref uint pBytesReturned, nint pOverlapped)
    {
        OutBuffer = [];
        nOutBufferSize = 0;
        var target = dwIoControlCode == FSCTL_GET_REPARSE_POINT && _paths.TryGetValue(hDevice.DangerousGetHandle(), out var path)
            ? new FileInfo(path).LinkTarget
            : null;
        if (target is null)
        {
            return false;
        }

        var data = Encoding.Unicode.GetBytes(target);
        OutBuffer = new byte[8 + data.Length];
        BitConverter.TryWriteBytes(OutBuffer.AsSpan(0, 4), IO_REPARSE_TAG_SYMLINK);
        BitConverter.TryWriteBytes(OutBuffer.AsSpan(4, 2), (ushort)data.Length);
        data.CopyTo(OutBuffer, 8);
        nOutBufferSize = (uint)OutBuffer.Length;
        pBytesReturned = nOutBufferSize;
        return true;
    }
}

public class VolumeManagementStandIn : IVolumeManagementService
{
    public Dictionary<string, List<string>> GetAllVolumesWithPaths() => new();

    public string GetVolumeNameForVolumeMountPoint(string mountPoint) => string.Empty;

    public VolumeFileIdentity? GetFileIdentity(string path) => null;
}
