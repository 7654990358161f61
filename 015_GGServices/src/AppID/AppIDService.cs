/*
 * Resolves the engine ID and the anonymous ID once, at construction, from appids.json in the data
 * path. When that file has no engine ID, the value comes from the "guid" entry of guid.json in the
 * shared data path and is written back to appids.json. If appids.json already exists, its other
 * fields are kept. The anonymous ID is only read, never written, and becomes empty when absent.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text.Json;
using GG.Services.ApplicationConfiguration;
using SteelSeries.GG.Logging;

namespace GG.Services.AppID;

public class AppIDService : IAppIDService
{
    public string EngineID { get; }
    public string AnonymousID { get; }

    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly string _engineGuidFilename = "guid.json";
    private readonly string _appIDFilename = "appids.json";

    public AppIDService(IApplicationConfigurationService applicationConfiguration, ILogger logger, IFileSystem fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        var appIDFilePath = Path.Join(applicationConfiguration.DataPath, _appIDFilename);

        AppIDs appIDs = new AppIDs();
        if (fileSystem.File.Exists(appIDFilePath))
        {
            // A JSON null keeps the empty AppIDs. Malformed JSON throws a JsonException out of the
            // constructor.
            appIDs = JsonSerializer.Deserialize<AppIDs>(fileSystem.File.ReadAllText(appIDFilePath)) ?? appIDs;
        }
        else
        {
            _logger.Information("AppIDs file does not exist.");
        }

        if (string.IsNullOrEmpty(appIDs.EngineID))
        {
            var engineGuidFilePath = Path.Join(applicationConfiguration.SharedDataPath, _engineGuidFilename);
            _logger.Information("No EngineID found appids.json. Updating EngineID from guid.json.");
            EngineID = getEngineGuid(engineGuidFilePath);
        }
        else
        {
            EngineID = appIDs.EngineID;
            _logger.Information("Using existing EngineID from appids.json.");
        }

        var newAppIDs = new AppIDs { EngineID = this.EngineID };
        // The file is written only when the engine ID changed. If guid.json yields "abc" and
        // appids.json had none, null differs from "abc" and the file is written. If both are
        // missing, the setter turns "" into null, null equals null, and nothing is written, while
        // EngineID stays "".
        if (newAppIDs.EngineID != appIDs.EngineID)
        {
            if (!fileSystem.File.Exists(appIDFilePath))
            {
                // no appids.json file, create one
                var json = JsonSerializer.Serialize(newAppIDs);
                fileSystem.File.WriteAllText(appIDFilePath, json);
            }
            else
            {
                // preserve other data when updating engine id
                appIDs.EngineID = newAppIDs.EngineID;

                // The whole object is reserialized, so install_id, anonymous_id and a non-null
                // webinstaller_id survive the update.
                var json = JsonSerializer.Serialize(appIDs);
                fileSystem.File.WriteAllText(appIDFilePath, json);
            }
        }

        AnonymousID = appIDs.AnonymousID ?? string.Empty;
        if (string.IsNullOrEmpty(AnonymousID))
        {
            _logger.Information("No AnonymousID found in appids.json.");
        }
    }

    /// <summary>
    /// Returns "" when guid.json is missing or has no "guid" key. It throws if the file is not a
    /// JSON object of string values.
    /// </summary>
    private string getEngineGuid(string engineGuidFilePath)
    {
        if (!_fileSystem.File.Exists(engineGuidFilePath))
        {
            _logger.Information("Engine GUID file does not exist.");
            return "";
        }

        Dictionary<string, string>? engineGuidDict = JsonSerializer.Deserialize<Dictionary<string, string>>(_fileSystem.File.ReadAllText(engineGuidFilePath));
        if (engineGuidDict != null && engineGuidDict.TryGetValue("guid", out string? guid))
        {
            return guid;
        }

        _logger.Information("Failed to read engine GUID from guid.json.");
        return "";
    }
}
