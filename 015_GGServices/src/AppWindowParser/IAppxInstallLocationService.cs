namespace GG.Services.AppWindowParser;

/// <summary>
/// Enumerates APPX package install locations for installed packages.
/// </summary>
public interface IAppxInstallLocationService
{
    /// <summary>
    /// Each item is an install location path, returned as a string.
    /// </summary>
    IEnumerable<string> GetAppxInstallLocations();
}
