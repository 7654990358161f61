/*
 * JSON model holding a sub-app name, serialized under the "subAppName" key.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Events.SubApps
{
    public record SubAppDisableResponse
    {
        [JsonProperty("subAppName")]
        public string SubAppName { get; set; }
    }
}
