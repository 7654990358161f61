/*
 * Declares one engine device feature, DeviceSidetone = 1, carrying a Description string.
 */
namespace QuaraTix.Models.AudioDeviceMetadata

{
    using System.ComponentModel;



    public enum EngineDeviceFeature

    {

        [Description("sidetone-enabled")]

        DeviceSidetone = 1,

    }

}
