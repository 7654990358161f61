/*
 * Wraps the engine App so it appears under an engine key in JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubApps
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record Apps
    {
        public App Engine { get; set; }
    }
}
