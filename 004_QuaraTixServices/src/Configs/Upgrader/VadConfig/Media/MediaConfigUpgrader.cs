/*
 * Upgrades a Media device config to schema version 5 without touching its data. After validation,
 * the only step assigns a default image and returns a copy of the config with the new version
 * number.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Media;

public class MediaConfigUpgrader : IVadConfigUpgrader
{
    private const int LatestSchemaVersion = 5;
    private const VirtualAudioDevice UpgraderVirtualAudioDevice = VirtualAudioDevice.Media;
    private readonly ILogger _logger;

    public int LatestVersion => LatestSchemaVersion;

    public MediaConfigUpgrader(ILogger logger)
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

        string image = string.Empty;

        // Only version 4 has a step. Versions 1 to 3 pass the validator but land in the default
        // branch and throw ArgumentOutOfRangeException.
        switch (config.SchemaVersion)
        {
            case 4: // v4 -> v5
                // Presets get the shared preset image and other configs the media image; case 5
                // then returns the copy with that image.
                image = config.IsPreset ? Constants.Config.DefaultPresetImage : Constants.Config.DefaultMediaImage;
                goto case 5;

            case 5: // v5 [latest]
                return new Config(config)
                {
                    SchemaVersion = LatestSchemaVersion,
                    Image = image
                };

            default:
                throw new ArgumentOutOfRangeException(nameof(config), config.SchemaVersion, $"Config schema version: ({config.SchemaVersion}) out of [1, {LatestSchemaVersion - 1}]");
        }
    }
}
