/*
 * Models a stream redirection for Newtonsoft JSON with camelCase keys. Every member must be
 * present and non-null, except DeviceId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Redirection;

[JsonObject(ItemRequired = Required.Always, NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record StreamRedirection
{
    public StreamRedirectionId StreamRedirectionId { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string DeviceId { get; set; }

    /// <summary>
    /// Defaults to an empty list, so a newly built instance has a non-null Status before anything
    /// is assigned.
    /// </summary>
    public IEnumerable<StreamRedirectionStatus> Status { get; set; } =
        new List<StreamRedirectionStatus>();

    public bool IsRunning { get; set; }
}
