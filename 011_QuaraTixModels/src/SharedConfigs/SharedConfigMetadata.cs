using Newtonsoft.Json;

namespace QuaraTix.Models.SharedConfigs;

/// <summary>
/// Data that is NOT encoded into the `ss://` protocol,
/// but provided for the GUI or other apps to read.
/// </summary>
public record SharedConfigMetadata
{
    /// <summary>
    /// Name of the shared config
    /// </summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Author of the shared config
    /// </summary>
    [JsonProperty("author")]
    public string? Author { get; set; }

}
