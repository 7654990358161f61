/*
 * JSON target holding per-key overlay setting lists plus product-level settings. When a key is
 * absent, its collection stays empty.
 */
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public sealed record OverlaySettingsData
{
    [JsonPropertyName("settings")] 
    public Dictionary<string, List<OverlaySetting>> Settings { get; set; } = new();

    [JsonPropertyName("productsettings")]
    public List<ProductOverlaySetting> ProductSettings { get; set; } = new();
}
