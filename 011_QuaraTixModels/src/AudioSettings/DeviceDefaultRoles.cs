using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;

using System;







namespace QuaraTix.Models.AudioSettings

{
    /// <summary>
    /// Flags, but Console is 0, so HasFlag(Console) is always true. All equals Multimedia |
    /// Communications.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    [Flags]

    public enum DeviceDefaultRoles

    {

        Console = 0,



        Multimedia = 1,



        Communications = 2,



        All = 3,

    }

}
