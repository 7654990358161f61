/*
 * Headphones or Speakers, which Newtonsoft.Json writes as "headphones" or "speakers".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;








namespace QuaraTix.Models.AudioSettings

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum FormFactor

    {

        Headphones,



        Speakers,

    }

}
