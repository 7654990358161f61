/*
 * Relative (0) or absolute (1) change, written to JSON as "relative" or "absolute".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;








namespace QuaraTix.Models.ChatMix

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum ChatChangeType

    {

        Relative = 0,



        Absolute = 1,

    }

}
