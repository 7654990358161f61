using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Every property is nullable with no default, so omitted keys deserialize as null and need
/// checking before use.
/// </summary>
public record RegisterOverlayPayload
{
    /// <summary>
    /// This is the sub app id that the app will use to identify the overlays.
    /// </summary>
    [JsonPropertyName("subAppId")] public string? SubAppId { get; set; }

    /// <summary>
    /// The name of the product.
    /// </summary>
    [JsonPropertyName("productName")] public string? ProductName { get; set; }

    /// <summary>
    /// This is an array of Overlay definitions
    /// </summary>
    [JsonPropertyName("overlays")] public Overlay[]? Overlays { get; set; }
}
