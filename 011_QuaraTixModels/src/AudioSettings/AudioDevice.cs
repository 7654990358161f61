/*
 * Describes one audio device as a Newtonsoft.Json record whose properties map to camel-style JSON
 * keys; HwId stays out of the JSON.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings;

public record AudioDevice
{
    [JsonProperty("friendlyName")] public string? FriendlyName { get; set; }

    [JsonProperty("id")] public string? ID { get; set; }

    [JsonProperty("dataFlow")] public DeviceDataFlow DataFlow { get; set; }

    [JsonProperty("role")] public DeviceRole Role { get; set; }

    [JsonProperty("channels")] public int Channels { get; set; }

    [JsonProperty("defaultRole")] public DeviceDefaultRoles DefaultRole { get; set; }

    [JsonProperty("fwUpdateRequired")] public bool FWUpdateRequired { get; set; }

    [JsonProperty("state")] public State State { get; set; }

    [JsonIgnore] public string? HwId { get; set; }

    /// <summary>
    /// True whenever Role is not the enum's zero value; it is written to JSON, but it has no
    /// setter, so an incoming "isVad" is not stored.
    /// </summary>
    [JsonProperty("isVad")] public bool IsVad => Role != default;
}
