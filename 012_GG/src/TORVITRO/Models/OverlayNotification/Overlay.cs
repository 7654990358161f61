/*
 * Holds one overlay's default settings as read from JSON. Each property is bound to an explicit
 * JSON key, so the C# names can change without changing the wire format.
 */
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Represents an overlay sent from the main app 
/// </summary>
public record Overlay
{
    [JsonPropertyName("name")] 
    public string Name { get; set; }
    
    [JsonPropertyName("displayName")] 
    public string DisplayName { get; set; }

    [JsonPropertyName("type")] 
    public OverlayType Type { get; set; }
    
    [JsonPropertyName("defaultEnabledValue")] 
    public bool DefaultEnabledValue { get; set; }

    [JsonPropertyName("duration")] 
    public int Duration { get; set; }

    /// <summary>
    /// The JSON key is position, not defaultPosition.
    /// </summary>
    [JsonPropertyName("position")] 
    public OverlayPosition DefaultPosition { get; set; }

    /// <summary>
    /// This key is snake_case, unlike the camelCase keys above.
    /// </summary>
    [JsonPropertyName("sound_filename")] 
    public string SoundFilename { get; set; }
}
