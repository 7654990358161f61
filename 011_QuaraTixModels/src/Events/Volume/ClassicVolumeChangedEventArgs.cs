/*
 * Event arguments that bundle an action type, a device role and a volume setting, all set by the
 * constructor and still writable afterwards.
 */
using System;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Events.Volume {
    public class ClassicVolumeChangedEventArgs : EventArgs {
        public ActionType Type { get; set; }
        public DeviceRole Role { get; set; }
        public VolumeSetting Data { get; set; }

        /// <summary>
        /// Arguments are stored without checks, so Data can be null.
        /// </summary>
        public ClassicVolumeChangedEventArgs(ActionType type, DeviceRole role, VolumeSetting data) {
            Type = type;
            Role = role;
            Data = data;
        }
    }
}
