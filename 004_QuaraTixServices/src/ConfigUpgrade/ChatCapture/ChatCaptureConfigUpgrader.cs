/*
 * Upgrades a stored chat-capture Config to schema version 2. Upgrade checks the device and
 * version. UpgradeToLatestVersion then deserializes the JSON Data into the model type registered
 * for that schema version, converts it with V1Extensions.Upgrade, and serializes the result into a
 * new Config. The version-to-type map is built once by reflection, on first use of the class, from
 * exported types named ChatCaptureConfig in the model assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using A = QuaraTix.Models.Configs.Types.V1.ChatCaptureConfig;
using B = QuaraTix.Models.Configs.Types.V2.ChatCaptureConfig;

namespace QuaraTix.Services.ConfigUpgrade.ChatCapture
{
    public class ChatCaptureConfigUpgrader : IVadConfigUpgrader
    {
        private const int LATEST_VERSION = 2;
        private const VirtualAudioDevice UPGRADER_VIRTUAL_AUDIO_DEVICE = VirtualAudioDevice.ChatCapture;

        /// <summary>
        /// If two same-named types report the same version, Single throws here, and the class fails
        /// with a TypeInitializationException on first use.
        /// </summary>
        private static readonly IDictionary<int, Type> SCHEMA_VERSION_DATA_MODEL_TYPES = GetDataModelTypeDictionary();

        private readonly ILogger _logger;

        public ChatCaptureConfigUpgrader(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Config Upgrade(Config config)
        {
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Configs for other devices belong to their own upgraders, which
            // VadConfigUpgraderFactory picks by device.
            if (config.VirtualAudioDevice != UPGRADER_VIRTUAL_AUDIO_DEVICE)
            {
                throw new InvalidOperationException(
                    $"Unknown config vad: {config.VirtualAudioDevice}; expected {UPGRADER_VIRTUAL_AUDIO_DEVICE}; config: {config}");
            }

            if (config.SchemaVersion < 1)
            {
                throw new InvalidOperationException($"Invalid config version: v{config.SchemaVersion}; config: {config}");
            }

            // Only versions below the latest are upgraded, so with LATEST_VERSION 2 the sole
            // accepted input is version 1; a config already at 2 throws instead of passing
            // through.
            if (config.SchemaVersion >= LATEST_VERSION)
            {
                throw new InvalidOperationException(
                    $"Unsupported config version upgrade: v{config.SchemaVersion}; target version {LATEST_VERSION}; config: {config}");
            }

            return UpgradeToLatestVersion(config);
        }

        private Config UpgradeToLatestVersion(Config config)
        {
            _logger.Information(
                $"Upgrading config: target version: '{LATEST_VERSION}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}' config data: '{config?.Data}'");

            // Declared dynamic so the one variable can hold the V1 model and then the V2 model
            // returned by the upgrade step.
            dynamic data = GetDataObject(config);

            switch (config.SchemaVersion)
            {
                case 1:
                    data = V1Extensions.Upgrade((A)data);
                    // Falling into the latest case lets steps chain: version 1 data becomes V2,
                    // then is serialized like data that began at version 2.
                    goto case LATEST_VERSION;

                case LATEST_VERSION:
                    // Example: a version 1 config yields a new Config built from the original,
                    // with SchemaVersion 2 and Data replaced by the serialized V2 object.
                    return new Config(config) { SchemaVersion = LATEST_VERSION, Data = JObject.FromObject(data) };

                default:
                    throw new ArgumentOutOfRangeException(nameof(config), config.SchemaVersion,
                        $"Config schema version: ({config.SchemaVersion}) out of [1, {LATEST_VERSION}]");
            }
        }

        private static object GetDataObject(Config config)
        {
            if (config.Data is JObject dataJObject)
            {
                var type = GetDataModelType(config);

                return dataJObject.ToObject(type);
            }

            throw new ArgumentException("unexpected data format", nameof(config));
        }

        private static Type GetDataModelType(Config config)
        {
            // Throws KeyNotFoundException when no model type is registered for the version.
            return SCHEMA_VERSION_DATA_MODEL_TYPES[config.SchemaVersion];
        }

        private static int GetSchemaVersion(Type type)
        {
            // Reads a public SCHEMA_VERSION constant; types lacking that field are grouped under
            // key 0.
            return (int)(type.GetField("SCHEMA_VERSION")?.GetRawConstantValue() ?? 0);
        }

        private static IDictionary<int, Type> GetDataModelTypeDictionary()
        {
            return Assembly.GetAssembly(typeof(ChatCaptureConfig))
                           .GetExportedTypes()
                           .Where(type => type.Name == nameof(ChatCaptureConfig))
                           .GroupBy(type => GetSchemaVersion(type))
                           .Select(versionedTypes =>
                               new { SchemaVersion = versionedTypes.Key, DataModelType = versionedTypes.Single() })
                           .ToDictionary(x => x.SchemaVersion, x => x.DataModelType);
        }
    }
}
