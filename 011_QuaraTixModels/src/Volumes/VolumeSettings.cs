/*
 * Volume level and mute flag, set only at initialization, with camelCase JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Volumes;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record VolumeSettings
{
    public float Volume { get; init; }
    public bool Muted { get; init; }
}
