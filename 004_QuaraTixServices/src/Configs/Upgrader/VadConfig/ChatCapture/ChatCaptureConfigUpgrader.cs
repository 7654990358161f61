/*
 * Upgrades a chat-capture config to schema version 6 by turning its Data into the typed model for
 * its stored version and chaining per-version Upgrade extensions until version 6. The model type
 * comes from a static dictionary built once by reflection: exported types named ChatCaptureConfig
 * in the models assembly, keyed by their SchemaVersion constant. The version-4 step also upgrades
 * DefaultData and the version-5 step picks a default image. Case 6 serializes data and default
 * data back to JObject on a copy of the config.
 */
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;
using V3 = QuaraTix.Models.Configs.Types.V3;
using V4 = QuaraTix.Models.Configs.Types.V4;
using DataModel = QuaraTix.Models.Configs.Types.ChatCaptureConfig;
using UpgraderVirtualAudioDevice = QuaraTix.Models.Configs.VirtualAudioDevice;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture
{
    public class ChatCaptureConfigUpgrader : IVadConfigUpgrader
    {
        private const int LatestSchemaVersion = 6;
        private const UpgraderVirtualAudioDevice Vad = UpgraderVirtualAudioDevice.ChatCapture;

        /// <summary>
        /// If two exported ChatCaptureConfig types carry the same SchemaVersion, Single throws
        /// while this field is initialized, and the class cannot be used.
        /// </summary>
        private static readonly Dictionary<int, Type> _schemaVersionDataModelTypes = GetDataModelTypeDictionary();

        private readonly ILogger _logger;

        public int LatestVersion => LatestSchemaVersion;

        public ChatCaptureConfigUpgrader(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Config Upgrade(Config config)
        {
            VadConfigUpgradeValidator.Validate(config, Vad, LatestSchemaVersion);

            return UpgradeToLatestVersion(config);
        }

        private Config UpgradeToLatestVersion(Config config)
        {
            _logger.Debug($"Upgrading config: target version: '{LatestSchemaVersion}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}'");

            // GetDataObject runs before the switch, so a stored version with no mapped model type
            // throws KeyNotFoundException there rather than reaching the default case. When Data
            // is not a JObject, data is null.
            dynamic data = GetDataObject(config);
            // Stays as the stored value unless the chain passes through case 4, which replaces it
            // with an upgraded model.
            dynamic defaultData = config.DefaultData;

            var image = string.Empty;

            switch (config.SchemaVersion)
            {
                case 1:
                    // The entry version decides how many steps run. A version-1 config runs the
                    // V1, V2, V3 and V4 steps in turn. A version-3 config starts here at the V3
                    // step.
                    var chatCaptureV1 = (V1.ChatCaptureConfig)data;
                    data = chatCaptureV1.Upgrade();

                    goto case 2;

                case 2:
                    var chatCaptureV2 = (V2.ChatCaptureConfig)data;
                    data = chatCaptureV2.Upgrade();

                    goto case 3;

                case 3:
                    var chatCaptureV3 = (V3.ChatCaptureConfig)data;
                    data = chatCaptureV3.Upgrade();

                    goto case 4;

                case 4:
                    var chatCaptureV4 = (V4.ChatCaptureConfig)data;
                    data = chatCaptureV4.Upgrade();

                    // Default data is parsed with the V4 model whatever the entry version was, so
                    // for a version-1 config only Data goes through the earlier steps. A
                    // DefaultData that is not a JObject throws ArgumentException.
                    defaultData = GetDefaultDataObject<V4.ChatCaptureConfig>(config);
                    var defaultChatCaptureV4 = (V4.ChatCaptureConfig)defaultData;

                    defaultData = defaultChatCaptureV4.Upgrade();

                    goto case 5;

                case 5:
                    // From case 5 on, the image is set; a config stored at version 6 enters past
                    // this point and keeps the empty image.
                    image = config.IsPreset ? Services.Constants.Config.DefaultPresetImage : Services.Constants.Config.DefaultChatCaptureImage;

                    goto case 6;

                // sequential config upgrade
                // switch cases need to fall through to their next case
                // according to sequential config version
                case 6:
                    // all previous config versions have been upgraded at this point

                    return new Config(config)
                    {
                        SchemaVersion = LatestSchemaVersion,
                        Data = JObject.FromObject(data),
                        DefaultData = JObject.FromObject(defaultData),
                        Image = image
                    };

                // unexpected version, throw
                default:
                    // Reached for versions that have a mapped model type but no case here, or when
                    // Data is null so no lookup happened.
                    throw new ArgumentOutOfRangeException(
                        nameof(config),
                        config.SchemaVersion,
                        $"Config schema version: ({config.SchemaVersion}) out of [1, {4}]");
            }
        }

        private static object GetDataObject(Config config)
        {
            return config.Data is JObject dataObject
                ? dataObject.ToObject(GetDataModelType(config))
                : null;
        }

        /// <summary>
        /// Unlike GetDataObject, a non-JObject value throws here instead of yielding null.
        /// </summary>
        private static object GetDefaultDataObject<T>(Config config)
        {
            return config.DefaultData is JObject defaultDataObject
                ? defaultDataObject.ToObject<T>()
                : throw new ArgumentException("unexpected data format", nameof(config));
        }

        private static Type GetDataModelType(Config config) => _schemaVersionDataModelTypes[config.SchemaVersion];

        /// <summary>
        /// Reads the SchemaVersion constant through reflection; a type without that field maps to
        /// 0.
        /// </summary>
        private static int GetSchemaVersion(Type type)
        {
            return (int)(type.GetField("SchemaVersion")?.GetRawConstantValue() ?? 0);
        }

        /// <summary>
        /// Only the type name is matched, so each versioned namespace contributes one candidate,
        /// keyed by its own constant rather than by namespace.
        /// </summary>
        private static Dictionary<int, Type> GetDataModelTypeDictionary()
        {
            return typeof(DataModel).Assembly.GetExportedTypes()
                .Where(type => type.Name == "ChatCaptureConfig")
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
