using GG.Models.Certificate;

namespace GG.Interop.Services.Symlink;

/// <summary>
/// Returns STATUS_FILEPATH_SYMLINK if the path or any ancestor is a symlink or mount point,
/// otherwise STATUS_OK.
/// </summary>
public interface ISymlinkCheckService
{
    VerificationStatus CheckForSymlink(string path);
}
