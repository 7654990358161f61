using Newtonsoft.Json;
using QuaraTix.Models.Configs;

namespace QuaraTix.Models.SharedConfigs;


/// <summary>
/// This is the data that gets encoded into our `ss://` protocol
/// </summary>
public record ConfigDataForSharing
{
    /// <summary>
    /// This points to the actual data of the shared config.
    /// </summary>
    [JsonProperty("data")]
    public object Data { get; set; }

    /// <summary>
    /// So that we may support schema changes. The format is like Semantic Versioning,
    /// but just a number, that goes up by 1 for each breaking change to what properties we accept.
    /// </summary>
    [JsonProperty("schemaVersion")]
    public int SchemaVersion { get; set; }


    /// <summary>
    /// Encoded with the data, so a shared link also names its virtual audio device. Renaming this
    /// JSON key would break decoding of already shared links.
    /// </summary>
    [JsonProperty("virtualAudioDevice")]
    public VirtualAudioDevice VirtualAudioDevice { get; set; }
}
