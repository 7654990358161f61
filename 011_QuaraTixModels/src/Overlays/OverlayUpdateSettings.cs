/*
 * Carries optional overlay settings; null fields are omitted from the JSON, so only values that
 * are set are sent.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Overlays;

public record OverlayUpdateSettings
{
    [JsonProperty(PropertyName = "enabled", NullValueHandling = NullValueHandling.Ignore)]
    public int? Enabled { get; set; }
    
    [JsonProperty(PropertyName = "position", NullValueHandling = NullValueHandling.Ignore)]
    public int? Position { get; set; }
}
