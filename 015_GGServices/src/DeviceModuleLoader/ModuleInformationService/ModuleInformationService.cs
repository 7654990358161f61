/*
 * Loads the device-modules.json manifest from the install folder and caches the load task, so
 * concurrent and later callers share one read until ClearCache. A load that fails with an I/O or
 * invalid-operation error gives the caller an empty manifest instead of throwing.
 */
using System.IO.Abstractions;
using System.Text.Json;
using GG.Services.ApplicationConfiguration;
using SteelSeries.GG.Logging;

namespace GG.Services.DeviceModuleLoader.ModuleInformationService;

public class ModuleInformationService : IModuleInformationService
{
    private const string ManifestFileName = "device-modules.json";
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    /// <summary>
    /// The task is cached rather than its result, so callers arriving during a load await the same
    /// read.
    /// </summary>
    private Task<ModulesManifest>? _cachedManifest;

    public ModuleInformationService(ILogger logger, IFileSystem fileSystem, IApplicationConfigurationService applicationConfigurationService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ??
                                           throw new ArgumentNullException(nameof(applicationConfigurationService));
    }

    public async Task<ModulesManifest> GetModulesManifest()
    {
        Task<ModulesManifest>? manifest = null;
        try
        {
            // Loaded once per instance until ClearCache; a failed load is dropped from the cache
            // so a later call reads the file again.
            if (_cachedManifest == null)
            {
                _cachedManifest = LoadModulesManifest();
            }
            manifest = _cachedManifest;
            // Load errors surface at this await; only InvalidOperationException and IOException,
            // which covers a missing file, are handled below, and any other exception propagates.
            return await manifest;
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            // Cleared only if the cache still holds the task that failed, so a load that another
            // caller started after ClearCache is kept.
            if (_cachedManifest == manifest)
            {
                _cachedManifest = null;
            }
            _logger.Debug("Failed to load the modules manifest.", ex);
            return new ModulesManifest();
        }
    }

    /// <summary>
    /// The next GetModulesManifest call reads the file again.
    /// </summary>
    public void ClearCache()
    {
        _cachedManifest = null;
    }
    
    private async Task<ModulesManifest> LoadModulesManifest()
    {
        var fullpath = _fileSystem.Path.Combine(_applicationConfigurationService.InstallPath, ManifestFileName);
        var content = await _fileSystem.File.ReadAllTextAsync(fullpath);
        // JSON null deserializes to null, which becomes InvalidOperationException so the caller
        // handles it like a failed read.
        return JsonSerializer.Deserialize<ModulesManifest>(content)
               ?? throw new InvalidOperationException("Failed to deserialize device-modules.json.");
    }
}
