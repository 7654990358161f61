/*
 * Holds optional numeric limits and a step size for an action. The attributes send them as
 * camelCase JSON fields, and each null value is left out of the output.
 */
namespace QuaraTix.Models.SubAppActions;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record Metadata
{
    [JsonProperty(PropertyName = "minValue", NullValueHandling = NullValueHandling.Ignore)]
    public int? MinValue { get; set; }

    [JsonProperty(PropertyName = "maxValue", NullValueHandling = NullValueHandling.Ignore)]
    public int? MaxValue { get; set; }

    [JsonProperty(PropertyName = "delta", NullValueHandling = NullValueHandling.Ignore)]
    public float? Delta { get; set; }
}
