/*
 * Sub-app metadata record; redeclaring the positional property lets it carry the
 * "webServerAddress" JSON key.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Events.SubApps
{
    public record SubAppMetadata(string WebServerAddress)
    {
        [JsonProperty("webServerAddress")]
        public string WebServerAddress { get; set; } = WebServerAddress;
    }
}
