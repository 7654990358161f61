/*
 * Upgrades an auxiliary-device config to schema version 5. Upgrade first hands the config, the Aux
 * device and the target version to VadConfigUpgradeValidator, then switches on the stored schema
 * version. A version-4 config gets a default image and falls through to the version-5 step, which
 * returns a copy of the config stamped with version 5 and that image. Any other version throws.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using UpgraderVirtualAudioDevice = QuaraTix.Models.Configs.VirtualAudioDevice;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Auxiliary
{
    public class AuxConfigUpgrader : IVadConfigUpgrader
    {
        private const int LatestSchemaVersion = 5;
        private const UpgraderVirtualAudioDevice Vad = UpgraderVirtualAudioDevice.Aux;

        private readonly ILogger _logger;

        public int LatestVersion => LatestSchemaVersion;

        public AuxConfigUpgrader(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Config Upgrade(Config config)
        {
            // Validation runs before the switch, so the version steps below only see configs the
            // validator lets through for this device and target.
            VadConfigUpgradeValidator.Validate(config, Vad, LatestSchemaVersion);

            return UpgradeToLatestVersion(config);
        }

        private Config UpgradeToLatestVersion(Config config)
        {
            _logger.Debug($"Upgrading config: target version: '{LatestSchemaVersion}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}'");

            var image = string.Empty;

            switch (config.SchemaVersion)
            {
                case 4:
                    // Presets get the shared preset image; every other version-4 config gets the
                    // Aux default image.
                    image = config.IsPreset ? Services.Constants.Config.DefaultPresetImage : Services.Constants.Config.DefaultAuxImage;

                    // The image chosen here is carried into the version-5 copy step.
                    goto case 5;

                // sequential config upgrade
                // switch cases need to fall through to their next case
                // according to sequential config version
                case 5:
                    return new Config(config)
                    {
                        SchemaVersion = LatestSchemaVersion,
                        Image = image
                    };

                // unexpected version, throw
                default:
                    // Only versions 4 and 5 have cases; any other value lands here, and the
                    // exception records the stored version as its actual value.
                    throw new ArgumentOutOfRangeException(
                        nameof(config),
                        config.SchemaVersion,
                        $"Config schema version: ({config.SchemaVersion}) out of [1, {4}]");
            }
        }
    }
}
