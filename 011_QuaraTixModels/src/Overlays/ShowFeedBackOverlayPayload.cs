using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Overlays;

/// <summary>
/// Snake-case naming maps properties to JSON names, for example SecondaryIcon to "secondary_icon"
/// and ShowVolumeSlider to "show_volume_slider".
/// </summary>
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public record ShowFeedBackOverlayPayload
{
    public string Title { get; set; }
    public OverlayIconId Icon { get; set; }
    public OverlayIconId SecondaryIcon { get; set; }
    public OverlayColor Color { get; set; }
    public string Content { get; set; }

    public float Volume { get; set; }
    public bool IsMuted { get; set; }
    public bool ShowVolumeSlider { get; set; }
}
