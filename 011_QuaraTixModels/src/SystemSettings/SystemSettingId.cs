/*
 * System setting identifiers, serialized as camel-case strings, so AudioApplicationVolume is
 * written as audioApplicationVolume.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SystemSettings;

[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum SystemSettingId
{
    AudioApplicationVolume
}
