/*
 * Payload whose single read-only "name" property is always initialized from
 * SubApplication.AppName.
 */
using Newtonsoft.Json;
using SubApp = QuaraTix.Models.Constants.SubApplication;

namespace QuaraTix.Models.Events.SubApps
{
    public record SubAppReadyPayload
    {
        [JsonProperty("name")]
        public string? Name { get; } = SubApp.AppName;
    }
}
