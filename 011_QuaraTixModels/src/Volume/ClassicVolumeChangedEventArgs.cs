/*
 * Event data for a volume change tied to a device role, with value equality over action type, role
 * and volume setting so that repeated events can be compared or used as keys.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Volume {
    public class ClassicVolumeChangedEventArgs : EventArgs {
        public ActionType Type { get; set; }
        public DeviceRole Role { get; set; }
        public VolumeSetting Data { get; set; }
        public ClassicVolumeChangedEventArgs(ActionType type, DeviceRole role, VolumeSetting data) {
            Type = type;
            Role = role;
            Data = data;
        }
        /// <summary>
        /// The default comparer handles a null Data: two null settings compare equal.
        /// </summary>
        public override bool Equals(object? obj) {
            return obj is ClassicVolumeChangedEventArgs args &&
                   Type == args.Type &&
                   Role == args.Role &&
                   EqualityComparer<VolumeSetting>.Default.Equals(Data, args.Data);
        }
        public override int GetHashCode() {
            // Starts from a seed and folds in each field by multiply then add, so field order
            // changes the result; overflow wraps in an unchecked context.
            int hashCode = -1865731821;
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + Role.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<VolumeSetting>.Default.GetHashCode(Data);
            return hashCode;
        }
    }
}
