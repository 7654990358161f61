/*
 * Ready message whose properties serialize with camelCase keys "subAppName" and "metadata".
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Events.SubApps
{
    [JsonObject(
        NamingStrategyType = typeof(
            Newtonsoft.Json.Serialization.CamelCaseNamingStrategy
        )
    )]
    public record SubAppReadyData
    {
        /// <summary>
        /// Required.Always on both properties makes deserialization throw if either key is missing
        /// or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string? SubAppName { get; set; }

        [JsonProperty(Required = Required.Always)]
        public object? Metadata { get; set; }
    }
}
