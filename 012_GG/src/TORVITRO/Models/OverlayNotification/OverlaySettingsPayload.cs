using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Represents an overlay settings payload - overrides the default overlay properties
/// </summary>
public record OverlaySettingsPayload
{
    /// <summary>
    /// Enabled is an int, not a bool, and either field may be null when it is absent.
    /// </summary>
    [JsonPropertyName("enabled")] 
    public int? Enabled { get; set; }

    [JsonPropertyName("position")] 
    public int? Position { get; set; }
}
