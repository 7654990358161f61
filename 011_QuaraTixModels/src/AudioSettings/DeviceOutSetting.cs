/*
 * Holds an output volume, mute flag and feature string, which the camel-case naming strategy
 * writes as "volume", "mute" and "feature".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioSettings;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record DeviceOutSetting
{
    public float Volume { get; set; }

    public bool Mute { get; set; }

    public string? Feature { get; set; }
}
