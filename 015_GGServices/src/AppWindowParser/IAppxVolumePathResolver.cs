namespace GG.Services.AppWindowParser;

/// <summary>
/// Resolves APPX package paths from volume-relative paths to actual file system paths.
/// </summary>
public interface IAppxVolumePathResolver
{
    /// <summary>
    /// Resolves a volume path like "\\?\Volume{guid}\WindowsApps\..." to an actual path like "C:\Program Files\WindowsApps\...".
    /// </summary>
    /// <param name="volumePath">The volume-relative path to resolve</param>
    /// <returns>The resolved package path, or null if resolution fails</returns>
    string? ResolveVolumePath(string volumePath);
}
