/*
 * Lists the modes, which JSON writes and reads as camelCase names such as "classic" and "stream".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Modes;

[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum ModeId
{
    Classic = 0,
    Stream = 1,
}
