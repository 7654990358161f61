/*
 * Describes one overlay for JSON binding: DurationSeconds and DefaultPosition read the keys
 * duration and position, while the rest use the serializer's default naming.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Overlays;

public record OverlayData
{
    public string Name { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public OverlayType Type { get; set; }

    public bool DefaultEnabledValue { get; set; }

    [JsonProperty(PropertyName = "duration")]
    public int DurationSeconds { get; set; }

    [JsonProperty(PropertyName = "position")]
    public OverlayPosition DefaultPosition { get; set; }
}
