/*
 * JSON payload for a chat mix change, read with camelCase names; a missing or null Devices or
 * ChangeType makes deserialization fail, while the three integer fields default to zero.
 */
using Newtonsoft.Json;
using QuaraTix.Models.ChatMix;

namespace QuaraTix.Models.Events.ChatMix;

[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record ChatMixData
{
    [JsonProperty(Required = Required.Always)]
    public HashSet<string>? Devices { get; set; }

    [JsonProperty(Required = Required.Always)]
    public ChatChangeType ChangeType { get; set; }

    public int AbsoluteGameAttenuation { get; set; }

    public int AbsoluteChatAttenuation { get; set; }

    public int RelativeChange { get; set; }
}
