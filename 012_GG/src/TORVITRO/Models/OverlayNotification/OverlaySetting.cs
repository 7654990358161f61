/*
 * Carries one overlay's settings as a sealed record. Each JsonPropertyName spells the key exactly
 * as the property, so the JSON keys match these names whatever naming policy the serializer
 * options set.
 */
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public sealed record OverlaySetting
{
    [JsonPropertyName("ProductId")] public int ProductId { get; set; }

    /// <summary>
    /// This empty-string default, like those on the other string properties, stays in place when
    /// the JSON omits the key.
    /// </summary>
    [JsonPropertyName("Name")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("Localization")] public string Localization { get; set; } = string.Empty;

    [JsonPropertyName("DefaultEnabled")] public bool DefaultEnabled { get; set; }

    [JsonPropertyName("IsEnabled")] public bool IsEnabled { get; set; }

    [JsonPropertyName("Type")] public OverlayType Type { get; set; }

    [JsonPropertyName("GGVersion")] public string GGVersion { get; set; } = string.Empty;

    [JsonPropertyName("Duration")] public int Duration { get; set; }

    [JsonPropertyName("DefaultPosition")] public OverlayPosition DefaultPosition { get; set; }

    [JsonPropertyName("Position")] public OverlayPosition Position { get; set; }

    [JsonPropertyName("SoundFilename")] public string SoundFilename { get; set; } = string.Empty;
}
