using QuaraTix.Models.Configs;

namespace QuaraTix.Models.SharedConfigs;

/// <summary>
/// Extension methods for SharedConfig to convert to Config.
/// </summary>
public static class SharedConfigExtensions
{
    /// <summary>
    /// Converts a SharedConfig to a Config (for backwards compatibility).
    /// </summary>
    /// <param name="sharedConfig">The SharedConfig to convert.</param>
    /// <returns>A Config instance.</returns>
    public static Config ToConfig(this SharedConfig sharedConfig)
    {
        // Only the name, payload, schema version and virtual device are carried over; any other
        // metadata is dropped. The Metadata and Data objects are read directly, so a SharedConfig
        // missing either one throws here.
        return new Config
        {
            Name = sharedConfig.Metadata.Name,
            Data = sharedConfig.Data.Data,
            SchemaVersion = sharedConfig.Data.SchemaVersion,
            VirtualAudioDevice = sharedConfig.Data.VirtualAudioDevice
        };
    }
}
