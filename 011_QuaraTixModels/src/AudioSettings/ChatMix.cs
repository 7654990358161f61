/*
 * Carries a chat mix balance, state and Guid id as JSON; reading fails if "balance" is missing or
 * null.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings;

public record ChatMix
{
    [JsonProperty("balance", Required = Required.Always)]
    public float Balance { get; set; }

    [JsonProperty("state")] public ChatMixState State { get; set; }

    [JsonProperty("id")] public Guid Id { get; set; }
}
