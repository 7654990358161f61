using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Shows a registered overlay. The enums go to old GG as numbers.
/// </summary>
public record ShowOverlayPayload
{
    [JsonPropertyName("title")] public string? Title { get; set; }

    [JsonPropertyName("icon")] public OverlayIcon Icon { get; set; }

    [JsonPropertyName("color")] public OverlayColor Color { get; set; }

    [JsonPropertyName("priority")] public OverlayPriority Priority { get; set; }
}
