/*
 * Upgrades a Game device config to schema version 5. After validation, the stored JSON data is
 * deserialized into the model type registered for the config's current version and then passed
 * through each later version step in turn. The result is a new Config copied from the input, with
 * the new version, the re-serialized data and a default image. The map from version to type is
 * built once by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;
using V3 = QuaraTix.Models.Configs.Types.V3;
using V4 = QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Game;

public class GameConfigUpgrader : IVadConfigUpgrader
{
    private const int LatestSchemaVersion = 5;
    private const VirtualAudioDevice UpgraderVirtualAudioDevice = VirtualAudioDevice.Game;
    private readonly ILogger _logger;

    /// <summary>
    /// Keys are schema versions and values are the exported GameConfig types that carry that
    /// version. The map is shared by all instances.
    /// </summary>
    private static readonly Dictionary<int, Type> _schemaVersionDataModelTypes = GetDataModelTypeDictionary();

    public int LatestVersion => LatestSchemaVersion;

    public GameConfigUpgrader(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Config Upgrade(Config config)
    {
        VadConfigUpgradeValidator.Validate(config, UpgraderVirtualAudioDevice, LatestSchemaVersion);

        return UpgradeToLatestVersion(config);
    }

    private Config UpgradeToLatestVersion(Config config)
    {
        _logger.Debug($"Upgrading config: target version: '{LatestVersion}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}'");

        dynamic data = GetDataObject(config);
        string image = string.Empty;

        // The cases fall through with goto, so a config runs every later step. Example: version 2
        // goes from V2 to V3, then V3 to V4, then gets its image and is saved as version 5 with
        // V4-shaped data, because step 4 only sets the image.
        switch (config.SchemaVersion)
        {
            case 1: // v1 -> v2
                data = V1Extensions.Upgrade((V1.GameConfig) data);
                goto case 2;

            case 2: // v2 -> v3
                data = V2Extensions.Upgrade((V2.GameConfig) data);
                goto case 3;

            case 3: // v3 -> v4
                data = V3Extensions.Upgrade((V3.GameConfig) data);
                goto case 4;

            case 4: // v4 -> v5
                // Presets and ordinary configs get different default images.
                image = config.IsPreset ? Constants.Config.DefaultPresetImage : Constants.Config.DefaultGameImage;
                goto case 5;

            case 5: // v5 [latest]
                return new Config(config)
                {
                    SchemaVersion = LatestSchemaVersion,
                    Data = JObject.FromObject(data),
                    Image = image
                };

            default:
                throw new ArgumentOutOfRangeException(nameof(config), config.SchemaVersion, $"Config schema version: ({config.SchemaVersion}) out of [1, {V4.GameConfig.SchemaVersion}]");
        }
    }

    private static object GetDataObject(Config config)
    {
        // Data must already be a JObject; any other shape is rejected before the type lookup.
        if (config.Data is not JObject jObject)
        {
            throw new ArgumentException("unexpected data format", nameof(config));
        }

        var type = GetDataModelType(config);
        var data = jObject.ToObject(type);

        return data!;
    }

    private static Type GetDataModelType(Config config)
    {
        // A version with no registered type throws KeyNotFoundException from the indexer.
        return _schemaVersionDataModelTypes[config.SchemaVersion];
    }

    private static int GetSchemaVersion(Type type)
    {
        // Reads a public constant field named SchemaVersion; a type without one maps to 0.
        return (int?)type.GetField("SchemaVersion")?.GetRawConstantValue() ?? 0;
    }

    private static Dictionary<int, Type> GetDataModelTypeDictionary()
    {
        // Gathers every exported type named GameConfig in the models assembly and keys it by
        // schema version. Single throws if two such types share a version, which would fail the
        // static initializer.
        return typeof(QuaraTix.Models.Configs.Types.GameConfig).Assembly
            .GetExportedTypes()
            .Where(type => type.Name == nameof(QuaraTix.Models.Configs.Types.GameConfig))
            .GroupBy(type => GetSchemaVersion(type))
            .Select(versionedTypes => (SchemaVersion: versionedTypes.Key, DataModelType: versionedTypes.Single()))
            .ToDictionary(x => x.SchemaVersion, x => x.DataModelType);
    }
}
