/*
 * Holds one device's identifier and its set of supported features, with property names mapped
 * through a snake_case naming strategy when read from JSON.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Features;

namespace QuaraTix.Models.Events.Metadata {
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
    public class MetadataDataEntry {
        [JsonConstructor]
        public MetadataDataEntry(string deviceID, HashSet<Feature> supportedFeatures) {
            DeviceID = deviceID;
            SupportedFeatures = supportedFeatures;
        }
        /// <summary>
        /// Deserialization throws if the JSON lacks this key or gives it a null value.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string DeviceID { get; set; }
        public HashSet<Feature> SupportedFeatures { get; }
    }
}
