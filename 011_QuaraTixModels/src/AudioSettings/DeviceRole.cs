/*
 * Device roles from None (0) to Aux (6), written to JSON as camelCase names such as "chatRender".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;








namespace QuaraTix.Models.AudioSettings

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum DeviceRole

    {

        None,



        ChatRender,



        Game,



        ChatCapture,



        Stream,



        Media,



        Aux,

    }

}
