/*
 * Lists the installed-location paths of packages returned by PackageManager.FindPackagesForUser,
 * dropping any package without a location.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.Management.Deployment;

namespace GG.Services.AppWindowParser;

public class AppxInstallLocationService : IAppxInstallLocationService
{
    public IEnumerable<string> GetAppxInstallLocations()
    {
        var packageManager = new PackageManager();
        var packagesForUser = packageManager.FindPackagesForUser(string.Empty);

        var installLocations = packagesForUser
            .Select(package => package.InstalledLocation?.Path);

        return ExtractInstallLocations(installLocations);
    }

    /// <summary>
    /// Filters out null, empty and whitespace entries and returns them as a list, so the query runs
    /// only once.
    /// </summary>
    internal static List<string> ExtractInstallLocations(IEnumerable<string> installLocations)
    {
        return installLocations
            .Where(installLocation => !string.IsNullOrWhiteSpace(installLocation))
            .Select(installLocation => installLocation)
            .ToList();
    }
}
