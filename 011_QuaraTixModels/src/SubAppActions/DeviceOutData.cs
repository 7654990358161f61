/*
 * Holds the selected device output as a string, alongside a sequence of DeviceOutSetting entries.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.SubAppActions
{
    public record DeviceOutData
    {
        public string SelectedDeviceOut { get; set; }
        public IEnumerable<DeviceOutSetting> DeviceOutSettings { get; set; }
    }
}
