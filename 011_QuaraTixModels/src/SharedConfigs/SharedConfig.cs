using QuaraTix.Models.Configs;

namespace QuaraTix.Models.SharedConfigs;

/// <summary>
/// This is the encapsulating data that is sent to the GUI
/// </summary>
public record SharedConfig
{
    public ConfigDataForSharing? Data { get; set; }

    /// <summary>
    /// Extra metadata about shared config that is NOT encoded into the `ss://` protocol
    /// </summary>
    public SharedConfigMetadata? Metadata { get; set; }
}
