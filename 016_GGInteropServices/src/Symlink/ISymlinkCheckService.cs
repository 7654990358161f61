using GG.Models.Certificate;

namespace GG.Interop.Services.Symlink;

/// <summary>
/// Returns SymlinksFound if the path or any ancestor is a symlink or mount point, otherwise
/// Success.
/// </summary>
public interface ISymlinkCheckService
{
    VerificationStatus CheckForSymlink(string path);
}
