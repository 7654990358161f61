/*
 * Translates \\?\-prefixed volume paths into paths under a drive or Appx install folder. The
 * volume prefix is looked up in a case-insensitive cache, and a miss triggers one refresh before
 * giving up. A refresh maps each volume to a drive-root mount path. Volumes with no mount path are
 * matched to an Appx install folder when their root AppxManifest.xml has the same file identity as
 * the one in that folder. Cache entries are added or overwritten, never removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GG.Interop.Services.VolumeManagement;
using SteelSeries.GG.Logging;

namespace GG.Services.AppWindowParser;

public class AppxVolumePathResolver : IAppxVolumePathResolver
{
    private const string AppxManifestXml = "AppxManifest.xml";

    private readonly IVolumeManagementService _volumeManagementService;
    private readonly IAppxInstallLocationService _appxInstallLocationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Shared by every call to this instance; ConcurrentDictionary allows resolves and refreshes
    /// from several threads at once.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _volumePathCache = new(StringComparer.OrdinalIgnoreCase);

    public AppxVolumePathResolver(
        IVolumeManagementService volumeManagementService,
        IAppxInstallLocationService appxInstallLocationService,
        ILogger logger)
    {
        _volumeManagementService = volumeManagementService ?? throw new ArgumentNullException(nameof(volumeManagementService));
        _appxInstallLocationService = appxInstallLocationService ?? throw new ArgumentNullException(nameof(appxInstallLocationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string ResolveVolumePath(string volumePath)
    {
        // Shorter input cannot hold the 4-character \\?\ prefix plus a volume name.
        if (string.IsNullOrWhiteSpace(volumePath) || volumePath.Length < 4)
        {
            return string.Empty;
        }

        // The separator is searched after the prefix. Adding 5 converts its index in the substring
        // into the index just past it in the whole string. For "\\?\V\a.exe": index 1 + 5 = 6,
        // volume "\\?\V\" (with the trailing separator, as the cache keys are), relative "a.exe".
        var nextSlashIndex = volumePath[4..].IndexOfAny(['\\', '/']);
        if (nextSlashIndex < 0)
        {
            return string.Empty;
        }

        // 4 is the constant index size of the \\?\ prefix.
        nextSlashIndex += 5;
        var volume = volumePath[..nextSlashIndex];
        var relativePath = volumePath[nextSlashIndex..];
        var volumePathResult = LookupVolumePath(volume);

        // Only one refresh per miss; if the volume is still unknown, the caller receives "".
        if (string.IsNullOrWhiteSpace(volumePathResult))
        {
            RefreshVolumePathCache();
            volumePathResult = LookupVolumePath(volume);
        }

        if (string.IsNullOrWhiteSpace(volumePathResult))
        {
            return string.Empty;
        }

        return Path.Join(volumePathResult, relativePath);
    }

    private string LookupVolumePath(string volume)
    {
        return _volumePathCache.TryGetValue(volume, out var path) ? path : string.Empty;
    }

    /// <summary>
    /// Builds the volume map from mount paths, then lets matching Appx folders override entries for
    /// the same volume key, and merges the result into the cache.
    /// </summary>
    private void RefreshVolumePathCache()
    {
        var volumesWithPaths = _volumeManagementService.GetAllVolumesWithPaths();
        var (cachedVolumesWithPaths, cachedVolumesWithFileInfos) = GetPathsAndFileInfosFromVolumesData(volumesWithPaths);

        var appxFolders = _appxInstallLocationService.GetAppxInstallLocations();

        foreach (var appxFolder in appxFolders)
        {
            if (string.IsNullOrWhiteSpace(appxFolder))
            {
                continue;
            }

            var appxManifestFileIdentity = GetAppxManifestFileIdentity(appxFolder);

            if (appxManifestFileIdentity.HasValue &&
                cachedVolumesWithFileInfos.TryGetValue(appxManifestFileIdentity.Value, out var fileInfoProcess))
            {
                // The value stored is the volume name whose root manifest matched this folder's
                // manifest.
                var volumePath = fileInfoProcess!;
                _logger.Debug($"Caching appx volume path from AppxManifest.xml: {volumePath} => {appxFolder}");
                cachedVolumesWithPaths[volumePath.ToLowerInvariant()] = appxFolder;
            }
        }

        foreach (var (volume, path) in cachedVolumesWithPaths)
        {
            _volumePathCache[volume.ToLowerInvariant()] = path;
        }
    }

    /// <summary>
    /// Returns a map from volume to main mount path, plus a map from the file identity of each
    /// unmounted volume's root AppxManifest.xml to that volume.
    /// </summary>
    private (Dictionary<string, string>, Dictionary<VolumeFileIdentity, string?>) GetPathsAndFileInfosFromVolumesData(
        Dictionary<string, List<string>> volumesWithPaths)
    {
        var pathsWithVolumes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var fileInfosWithVolumes = new Dictionary<VolumeFileIdentity, string?>();

        foreach (var (volume, paths) in volumesWithPaths)
        {
            if (paths.Count == 0)
            {
                var volumeAppxManifestIdentity = GetAppxManifestFileIdentity(volume);
                if (volumeAppxManifestIdentity != null)
                {
                    fileInfosWithVolumes[volumeAppxManifestIdentity.Value] = volume;
                }
            }
            else
            {
                var mainPath = paths.FirstOrDefault(path => path.Length == 3); // we are looking for the path associated with the drive letter of the volume (eg. C:\) or the first one if not found
                if (string.IsNullOrWhiteSpace(mainPath))
                {
                    // No 3-character root exists, so the first mount path is used instead.
                    mainPath = paths[0];
                }

                if (!string.IsNullOrWhiteSpace(mainPath))
                {
                    _logger.Debug($"Caching appx volume path from Windows volume drives: {volume} => {mainPath}");
                    pathsWithVolumes[volume.ToLowerInvariant()] = mainPath;
                }
            }
        }

        return (pathsWithVolumes, fileInfosWithVolumes);
    }

    /// <summary>
    /// Returns the identity the volume service gives for the folder's AppxManifest.xml, or null
    /// when it gives none.
    /// </summary>
    private VolumeFileIdentity? GetAppxManifestFileIdentity(string directoryPath)
    {
        var appxManifestPath = Path.Join(directoryPath, AppxManifestXml);
        return _volumeManagementService.GetFileIdentity(appxManifestPath);
    }
}
