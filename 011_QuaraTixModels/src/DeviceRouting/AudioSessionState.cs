/*
 * Session states Inactive 0, Active 1 and Expired 2, written to JSON as camelCase strings such as
 * "expired".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;








namespace QuaraTix.Models.DeviceRouting

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum AudioSessionState

    {

        Inactive = 0x0,



        Active = 0x1,



        Expired = 0x2,

    }

}
