/*
 * Wraps overlay settings in one property, which snake_case naming maps to the key
 * get_product_overlays_settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Overlays;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public record OverlaysGetSettings
{
    public OverlaysSettings GetProductOverlaysSettings { get; set; } = null!;
}
