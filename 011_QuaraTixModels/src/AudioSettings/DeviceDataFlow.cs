/*
 * Render, Capture or All, which Newtonsoft.Json writes as "render", "capture" or "all".
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;








namespace QuaraTix.Models.AudioSettings

{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    public enum DeviceDataFlow

    {

        Render,

        Capture,

        All,

    }

}
