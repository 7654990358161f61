using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.AudioSettings;

/// <summary>
/// Represents a volume setting.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record VolumeSetting
{
    /// <summary>
    /// Gets or sets the volume value.
    /// </summary>
    public float Volume { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the volume is muted.
    /// </summary>
    public bool Muted { get; set; }

    /// <summary>
    /// Gets or sets the device role.
    /// </summary>
    public DeviceRole Role { get; set; }

    /// <summary>
    /// Gets or sets the stream redirection ID.
    /// </summary>
    public StreamRedirectionId Id { get; set; }
}
