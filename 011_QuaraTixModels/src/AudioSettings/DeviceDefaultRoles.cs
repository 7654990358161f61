using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;

using System;







namespace QuaraTix.Models.AudioSettings

{
    /// <summary>
    /// Flags: a device can be the default of several roles. None is a device that is the default
    /// of no role.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]

    [Flags]

    public enum DeviceDefaultRoles

    {

        None = 0,



        Console = 1,



        Multimedia = 2,



        Communications = 4,



        All = Console | Multimedia | Communications,

    }

}
