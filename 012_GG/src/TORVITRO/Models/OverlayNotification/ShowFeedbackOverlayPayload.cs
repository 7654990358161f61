using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Keys are snake_case through the attributes, which override any serializer naming policy. An
/// omitted icon or color key leaves the enum's zero value, not null.
/// </summary>
public record ShowFeedbackOverlayPayload
{
    /// <summary>
    /// This string is displayed on the notification
    /// </summary>
    [JsonPropertyName("title")] public string? Title { get; set; }

    /// <summary>
    /// The icon displayed on the notification
    /// </summary>
    [JsonPropertyName("icon")] public OverlayIcon Icon { get; set; }

    /// <summary>
    /// The secondary icon displayed on the notification
    /// </summary>
    [JsonPropertyName("secondary_icon")] public OverlayIcon SecondaryIcon { get; set; }

    /// <summary>
    /// This string is displayed on the notification
    /// </summary>
    [JsonPropertyName("content")] public string? Content { get; set; }

    /// <summary>
    /// One of the predefined overlay colors. Please refer to the
    /// Overlay Color Enum for all options.
    /// </summary>
    [JsonPropertyName("color")] public OverlayColor Color { get; set; }

    /// <summary>
    /// The volume value of the notification.
    /// </summary>
    [JsonPropertyName("volume")] public float Volume { get; set; }

    /// <summary>
    /// Whether the sound is muted.
    /// </summary>
    [JsonPropertyName("is_muted")] public bool IsMuted { get; set; }

    /// <summary>
    /// The setting controls the visibility of the volume slider.
    /// </summary>
    [JsonPropertyName("show_volume_slider")] public bool ShowVolumeSlider { get; set; }

    /// <summary>
    /// The sound volume value shown on the slider.
    /// </summary>
    [JsonPropertyName("sound_volume")] public int SoundVolume { get; set; }

    /// <summary>
    /// The analytics event attached to the notification.
    /// </summary>
    [JsonPropertyName("analytics_event")] public object? AnalyticsEvent { get; set; }
}
