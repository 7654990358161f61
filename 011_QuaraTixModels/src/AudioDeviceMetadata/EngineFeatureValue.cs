/*
 * Holds one typed value, mapped to the JSON "value" property.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.AudioDeviceMetadata;

public record EngineFeatureValue<T>
{
    #region JSON Properties

    [JsonProperty("value")] public T Value { get; set; }

    #endregion
}
