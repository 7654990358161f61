/*
 * Maps the JSON keys active and profiles_enabled onto two boolean flags.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Quickset.GG.RestApi;

public record StatusContent([property: JsonProperty("active")] bool IsActive, [property: JsonProperty("profiles_enabled")] bool AreProfilesEnabled);
