using System;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using GG.Interop.Services.ReparsePoint;
using GG.Models.Certificate;
using SteelSeries.GG.Logging;

namespace GG.Interop.Services.Symlink;

/// <summary>
/// Decides whether a path, or any directory above it, is a symbolic link or a mount point
/// (junction). A hit anywhere up the chain fails the check.
/// </summary>
public class SymlinkCheckService : ISymlinkCheckService
{
    private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
    private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

    private readonly IFileSystem _fileSystem;
    private readonly IReparsePointService _reparsePointService;
    private readonly ILogger _logger;

    public SymlinkCheckService(IFileSystem fileSystem, IReparsePointService reparsePointService, ILogger logger)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _reparsePointService = reparsePointService ?? throw new ArgumentNullException(nameof(reparsePointService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Walks from the full path up to the root one level at a time. Example: C:\a\b is checked as
    /// C:\a\b, then C:\a, then C:\. The first reparse link found returns STATUS_FILEPATH_SYMLINK.
    /// </summary>
    public VerificationStatus CheckForSymlink(string path)
    {
        // The path is normalized first, so relative input is resolved against the current
        // directory before the walk.
        var fullPath = _fileSystem.Path.GetFullPath(path);

        while (true)
        {
            if (isSymlink(fullPath))
            {
                return VerificationStatus.STATUS_FILEPATH_SYMLINK;
            }

            // GetParent returns null at the root, which ends the loop. A missing path makes
            // GetAttributes throw, and that exception propagates to the caller.
            var parent = _fileSystem.Directory.GetParent(fullPath);
            var parentPath = parent == null ? "" : parent.FullName;
            if (string.IsNullOrEmpty(parentPath))
            {
                break;
            }

            fullPath = parentPath;
        }

        return VerificationStatus.STATUS_OK;
    }

    /// <summary>
    /// Only reparse points whose tag is symlink or mount point count. Other reparse tags are
    /// treated as ordinary entries.
    /// </summary>
    private bool isSymlink(string path)
    {
        var fileAttributes = _fileSystem.File.GetAttributes(path);
        if ((fileAttributes & FileAttributes.ReparsePoint) == 0)
        {
            return false;
        }

        var data = _reparsePointService.ReadReparsePoint(path);
        // An empty buffer means the reparse data could not be read. It is logged and the entry is
        // treated as a link, so the check fails.
        if (data.Length == 0)
        {
            var lastError = Marshal.GetLastWin32Error();
            _logger.Information($"SymlinkCheckService: Failed to read reparse point {lastError}");
            return true;
        }

        var reparsePoint = ReparseData.ReadUsingBinaryReader(data);
        return reparsePoint.ReparseTag == IO_REPARSE_TAG_SYMLINK || reparsePoint.ReparseTag == IO_REPARSE_TAG_MOUNT_POINT;
    }
}
