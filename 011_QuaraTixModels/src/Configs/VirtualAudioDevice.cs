/*
 * Virtual devices are numbered from 1, so the enum default of 0 matches no member; JSON uses
 * camelCase names such as "chatRender".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;







namespace QuaraTix.Models.Configs

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum VirtualAudioDevice

    {

        Game = 1,



        ChatRender = 2,



        ChatCapture = 3,



        Media = 4,



        Aux = 5,

    }

}
