/*
 * Bit-valued device states written as camelCase strings; ActiveOrDisabled and All combine several
 * bits.
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;



namespace QuaraTix.Models.AudioSettings

{

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum State

    {

        Active = 0x00000001,



        Disabled = 0x00000002,



        ActiveOrDisabled = 0x00000001 | 0x00000002, // Active + Disabled



        Notpresent = 0x00000004,



        Unplugged = 0x00000008,



        /// <summary>
        /// 0x0F is the four single bits 1, 2, 4 and 8 together.
        /// </summary>
        All = 0x0000000F,

    }

}
