/*
 * Upgrades a stored game virtual-audio-device config from an older schema version to version 3.
 * Upgrade first checks the device and the version. UpgradeToLatestVersion then deserializes the
 * JSON data into the model type registered for that version and chains the per-version Upgrade
 * extension methods until it reaches the version 3 model. The version-to-type map is built once,
 * by reflection, keyed by each GameConfig type's SCHEMA_VERSION constant. The result is a new
 * Config built from the input, with the new version and the re-serialized data.
 */
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;

namespace QuaraTix.Services.ConfigUpgrade.Game
{
    public class GameConfigUpgrader : IVadConfigUpgrader
    {
        /// <summary>
        /// Built during type initialization. If two GameConfig types report the same
        /// SCHEMA_VERSION, Single throws and the class cannot be used.
        /// </summary>
        private static readonly IDictionary<int, Type> SCHEMA_VERSION_DATA_MODEL_TYPES = GetDataModelTypeDictionary();
        /// <summary>
        /// This is the target version, so Upgrade accepts only configs at versions 1 and 2.
        /// </summary>
        private const int LATEST_VERSION = 3;
        private const VirtualAudioDevice UPGRADER_VIRTUAL_AUDIO_DEVICE = VirtualAudioDevice.Game;

        private readonly ILogger _logger;

        public GameConfigUpgrader(ILogger logger)
        {
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        public Config Upgrade(Config config)
        {
            if (config == null)
            {
                throw new System.ArgumentNullException(nameof(config));
            }

            // Only game configs are accepted; a config for any other device throws
            // InvalidOperationException.
            if (config.VirtualAudioDevice != UPGRADER_VIRTUAL_AUDIO_DEVICE)
            {
                throw new System.InvalidOperationException(
                    $"Unknown config vad: {config.VirtualAudioDevice}; expected {UPGRADER_VIRTUAL_AUDIO_DEVICE}; config: {config}");
            }

            if (config.SchemaVersion < 1)
            {
                throw new System.InvalidOperationException(
                    $"Invalid config version: v{config.SchemaVersion}; config: {config}");
            }

            // A config already at version 3 or higher is rejected rather than returned unchanged,
            // so callers must check the version before asking for an upgrade.
            if (config.SchemaVersion >= LATEST_VERSION)
            {
                throw new System.InvalidOperationException(
                    $"Unsupported config version upgrade: v{config.SchemaVersion}; target version {LATEST_VERSION}; config: {config}");
            }

            return UpgradeToLatestVersion(config);
        }

        private Config UpgradeToLatestVersion(Config config)
        {
            _logger.Information($"Upgrading config: target version: '{LATEST_VERSION}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}' config data: '{config?.Data}'");
            // dynamic lets the switch cast this one variable to each version's model type in turn.
            dynamic dataObject = GetDataObject(config);
            switch (config.SchemaVersion)
            {
                // The cases fall through with goto. A v1 config becomes a V2 model and then a V3
                // model, while a v2 config starts at case 2 and takes one step.
                case 1:
                    dataObject = ((V1.GameConfig)dataObject).Upgrade();
                    goto case 2;
                case 2:
                    dataObject = ((V2.GameConfig)dataObject).Upgrade();
                    goto case 3;
                case 3:
                    // The result is built from the input config, with only SchemaVersion and Data
                    // overridden.
                    var result = new Config(config)
                    {
                        SchemaVersion = LATEST_VERSION,
                        Data = JObject.FromObject(dataObject),
                    };

                    return result;

                default:
                    throw new ArgumentOutOfRangeException(nameof(config), config.SchemaVersion, $"Config schema version: ({config.SchemaVersion}) out of [1, {LATEST_VERSION}]");
            }
        }

        private static object GetDataObject(Config config)
        {
            // Data must already be a JObject; any other form throws ArgumentException.
            if (config.Data is JObject dataObject)
            {
                var dataType = GetDataModelType(config);
                return dataObject.ToObject(dataType);
            }

            throw new ArgumentException("unexpected data format", nameof(config));
        }

        private static Type GetDataModelType(Config config)
        {
            // A version with no registered model type throws KeyNotFoundException.
            return SCHEMA_VERSION_DATA_MODEL_TYPES[config.SchemaVersion];
        }

        private static int GetSchemaVersion(Type type)
        {
            // Reads the public SCHEMA_VERSION constant, and a type without that field is keyed as
            // version 0.
            return (int)(type.GetField("SCHEMA_VERSION")?.GetRawConstantValue() ?? 0);
        }

        private static IDictionary<int, Type> GetDataModelTypeDictionary()
        {
            // Only exported types named exactly GameConfig are considered, from any namespace of
            // the assembly that holds the unversioned GameConfig.
            return Assembly.GetAssembly(typeof(Models.Configs.Types.GameConfig))
                .GetExportedTypes()
                .Where(type => type.Name == nameof(Models.Configs.Types.GameConfig))
                .GroupBy(type => GetSchemaVersion(type))
                .Select(versionedTypes => new
                {
                    SchemaVersion = versionedTypes.Key,
                    DataModelType = versionedTypes.Single()
                })
                .ToDictionary(x => x.SchemaVersion, x => x.DataModelType);
        }

    }
}
