/*
 * Ids for audio redirection channels; both enums are read and written in JSON as camelCase names,
 * so MicPlayer becomes "micPlayer".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Redirection;

[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum RedirectionId
{
    /// <summary>
    /// Numbering starts at 1, so no member has the value zero.
    /// </summary>
    Game = 1,
    Chat = 2,
    Mic = 3,
    MicPlayer = 4,
    MicCopy = 5,
    Media = 6,
    Aux = 7,
}

[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum StreamRedirectionId
{
    Streaming = 0,
    Monitoring = 1,
    Mic = 2,
}
