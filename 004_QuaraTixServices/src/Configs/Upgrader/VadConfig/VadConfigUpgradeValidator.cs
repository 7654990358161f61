/*
 * Shared precondition check that the device upgraders run before any conversion. The config must
 * be non-null, belong to the upgrader's device, and have a version from 1 up to one below the
 * target.
 */
using System;
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig;

public static class VadConfigUpgradeValidator
{
    public static void Validate(Config config, VirtualAudioDevice upgraderVirtualAudioDevice, int configLatestVersion)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        if (config.VirtualAudioDevice != upgraderVirtualAudioDevice)
        {
            throw new InvalidOperationException($"Unknown config vad: {config.VirtualAudioDevice}; expected {upgraderVirtualAudioDevice}; config: {config}");
        }

        if (config.SchemaVersion < 1)
        {
            throw new InvalidOperationException($"Invalid config version: v{config.SchemaVersion}; config: {config}");
        }

        // A config already at the target version is rejected rather than returned unchanged; with
        // a target of 5, only versions 1 to 4 pass.
        if (config.SchemaVersion >= configLatestVersion)
        {
            throw new InvalidOperationException($"Unsupported config version upgrade: v{config.SchemaVersion}; target version {configLatestVersion}; config: {config}");
        }
    }
}
