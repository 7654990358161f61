/*
 * Chat mix states that Newtonsoft.Json writes as camelCase strings, for example
 * "differentDeviceSelected".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;



namespace QuaraTix.Models.AudioSettings

{

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum ChatMixState

    {

        Enabled,



        FiniteWheel,



        DifferentDeviceSelected,



        NoDeviceSelected,

    }

}
