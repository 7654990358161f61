/*
 * Reports a sub-app name and its mode; Newtonsoft writes camelCase keys such as subAppName.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Modes
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record SonarModeChanged
    {
        public string SubAppName { get; set; }

        public string SubAppMode { get; set; }
    }
}
