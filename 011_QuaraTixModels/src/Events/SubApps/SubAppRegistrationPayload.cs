/*
 * Registration payload: "name" plus a nested "metadata" object built from the given address.
 */
using Newtonsoft.Json;
using SubApp = QuaraTix.Models.Constants.SubApplication;

namespace QuaraTix.Models.Events.SubApps
{
    /// <summary>
    /// JsonIgnore keeps the generated webServerAddress property out of the top-level JSON.
    /// </summary>
    public record SubAppRegistrationPayload([property: JsonIgnore] string webServerAddress)
    {
        [JsonProperty("name")]
        public string Name { get; set; } = SubApp.AppName;

        [JsonProperty("metadata")]
        public SubAppMetadata Metadata { get; set; } =
            new SubAppMetadata(webServerAddress);
    }
}
