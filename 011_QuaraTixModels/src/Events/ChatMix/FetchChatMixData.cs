/*
 * JSON request naming a single device, serialized under the camelCase key "device".
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Events.ChatMix;

[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record FetchChatMixData
{
    public string Device { get; set; }
}
