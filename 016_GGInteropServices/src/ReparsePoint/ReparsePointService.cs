/*
 * Reads the reparse data of a file or directory by opening the entry itself through IWinIOService
 * and sending the get-reparse-point control code. Any failure returns an empty array, so callers
 * treat length zero as unreadable.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using GG.Interop.Services.WinIO;
using SteelSeries.GG.Logging;

namespace GG.Interop.Services.ReparsePoint;

public class ReparsePointService : IReparsePointService
{
    private const uint GENERIC_READ = 0x80000000;
    private const uint FILE_SHARE_READ = 0x00000001;
    private const uint OPEN_EXISTING = 3;
    private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
    /// <summary>
    /// The open-reparse-point flag makes CreateFile open the link itself instead of its target, and
    /// backup semantics is needed to open directories.
    /// </summary>
    private const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
    private const uint FSCTL_GET_REPARSE_POINT = 0x000900A8;

    private readonly IWinIOService _winIOService;
    private readonly ILogger _logger;

    public ReparsePointService(IWinIOService winIOService, ILogger logger)
    {
        _winIOService = winIOService ?? throw new ArgumentNullException(nameof(winIOService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public byte[] ReadReparsePoint(string path)
    {
        using var fileHandle = openReparsePoint(path);
        if (fileHandle.IsInvalid)
        {
            // Only a failure to open is logged. The error code is read right away, before later
            // calls can overwrite it.
            _logger.Information($"ReparsePointService: Unable to open path: {Marshal.GetLastWin32Error()}");
            return Array.Empty<byte>();
        }

        uint bytesReturned = 0;
        // No input is sent. The output buffer is allocated by the service, and bytesReturned is
        // not read afterwards.
        if (!_winIOService.DeviceIoControl(
            fileHandle,
            FSCTL_GET_REPARSE_POINT,
            [],
            0,
            out var buffer,
            out var _,
            ref bytesReturned,
            IntPtr.Zero
        ))
        {
            return Array.Empty<byte>();
        }
        return buffer;
    }

    private SafeFileHandle openReparsePoint(string path)
    {
        return _winIOService.CreateFile(
            path,
            GENERIC_READ,
            FILE_SHARE_READ,
            IntPtr.Zero,
            OPEN_EXISTING,
            FILE_FLAG_OPEN_REPARSE_POINT | FILE_FLAG_BACKUP_SEMANTICS,
            IntPtr.Zero
        );
    }
}
