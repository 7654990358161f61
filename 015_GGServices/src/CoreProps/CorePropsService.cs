/*
 * Reads and writes a JSON properties file holding the GG, GameSense and Engine addresses, keeping
 * the last value read or written in memory. Every public method takes one lock object, so reads,
 * read-modify-write updates and the cache never interleave across threads. The private writer
 * takes the same lock again, which works because C# locks are reentrant. Each write goes to the
 * primary data path and then, with the same content, to the legacy data path, while reads use only
 * the primary file.
 */
using System.IO.Abstractions;
using System.Text.Json;
using GG.Services.ApplicationConfiguration;
using SteelSeries.GG.Logging;

namespace GG.Services.CoreProps;

using CoreProps = GG.Models.CoreProps.CoreProps;

public class CorePropsService : ICorePropsService
{
    private static readonly string s_corePropsFileName = "coreProps.json";
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly string _corePropsFile;
    private readonly string _legacyCorePropsFile;
    private readonly object _corePropsFileLock = new();
    /// <summary>
    /// Null until the first read or write; once set, GetCoreProps returns it without reading the
    /// file again.
    /// </summary>
    private CoreProps? _cachedCoreProps;

    public CorePropsService(
        IApplicationConfigurationService applicationConfigurationService,
        ILogger logger,
        IFileSystem fileSystem)
    {
        ArgumentNullException.ThrowIfNull(applicationConfigurationService);

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _corePropsFile = Path.Combine(applicationConfigurationService.DataPath, s_corePropsFileName);
        _legacyCorePropsFile = Path.Combine(applicationConfigurationService.LegacyDataPath, s_corePropsFileName);
    }

    public CoreProps GetCoreProps()
    {
        lock (_corePropsFileLock)
        {
            if (_cachedCoreProps is not null)
            {
                return _cachedCoreProps;
            }

            try
            {
                // A missing or malformed file, or JSON null, caches an empty CoreProps, and that
                // default stays cached until a later write replaces it.
                var json = _fileSystem.File.ReadAllText(_corePropsFile);
                _cachedCoreProps = JsonSerializer.Deserialize<CoreProps>(json) ?? new CoreProps();
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Unable to read coreProps.json, defaulting cached data");
                _cachedCoreProps = new CoreProps();
            }

            return _cachedCoreProps;
        }
    }

    public void WriteGGAddress(string ggAddress)
    {
        lock (_corePropsFileLock)
        {
            CoreProps coreProps;
            try
            {
                // Starts from the file's current content rather than the cache, so the other
                // fields on disk are kept.
                var fileContents = _fileSystem.File.ReadAllText(_corePropsFile);
                coreProps = JsonSerializer.Deserialize<CoreProps>(fileContents) ?? new CoreProps();
                coreProps.GGEncryptedAddress = ggAddress;
            }
            catch (Exception ex)
            {
                // Unlike the update methods, an unreadable file here is replaced by one holding
                // only the new GG address.
                _logger.Debug($"Unable to write coreProps.json for GG addresses: {ex.Message}. Overwriting and creating file from scratch with new addresses.");
                coreProps = new CoreProps
                {
                    GGEncryptedAddress = ggAddress
                };
            }

            WriteCoreProps(coreProps);
        }
    }

    public void UpdateGameSenseAddress(string gamesenseAddress)
    {
        lock (_corePropsFileLock)
        {
            CoreProps? coreProps;
            try
            {
                var fileContents = _fileSystem.File.ReadAllText(_corePropsFile);
                // When the file is unreadable, or holds JSON null so this is null, nothing is
                // written.
                coreProps = JsonSerializer.Deserialize<CoreProps>(fileContents);
                if (coreProps != null)
                {
                    coreProps.GGGamesenseAddress = gamesenseAddress;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to update coreProps.json for new GameSense address: {ex.Message}");
                return;
            }

            if (coreProps != null)
            {
                WriteCoreProps(coreProps);
            }
        }
    }

    public void UpdateEngineEncryptedAddress(string engineEncryptedAddress)
    {
        lock (_corePropsFileLock)
        {
            CoreProps? coreProps;
            try
            {
                var fileContents = _fileSystem.File.ReadAllText(_corePropsFile);
                // Same rules as the GameSense update: the file is written only when it can be read
                // and parses to an object.
                coreProps = JsonSerializer.Deserialize<CoreProps>(fileContents);
                if (coreProps != null)
                {
                    coreProps.EngineEncryptedAddress = engineEncryptedAddress;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to update coreProps.json for new Engine encrypted address: {ex.Message}");
                return;
            }

            if (coreProps != null)
            {
                WriteCoreProps(coreProps);
            }
        }
    }

    private void WriteCoreProps(CoreProps coreProps)
    {
         lock (_corePropsFileLock)
         {
            // The cache is set before writing, so if either write throws, the cache already holds
            // the new values and the exception reaches the caller.
            _cachedCoreProps = coreProps;

            var json = JsonSerializer.Serialize(coreProps);
            _fileSystem.File.WriteAllText(_corePropsFile, json);
            // The legacy copy is written second, so it is not attempted if the primary write
            // throws.
            _fileSystem.File.WriteAllText(_legacyCorePropsFile, json);
        }
    }
}
