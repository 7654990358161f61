/*
 * Event data for a volume change on one stream for a given device role, holding the fields of both
 * the classic and stream-master event args; two instances are equal only when all four fields
 * match.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Volume {
    public class StreamVolumeChangedEventArgs : EventArgs {
        public ActionType Type { get; set; }
        public DeviceRole Role { get; set; }
        public StreamRedirectionId StreamId { get; set; }
        public VolumeSetting Data { get; set; }
        /// <summary>
        /// Every property is settable, so changing an instance that sits in a hash set or
        /// dictionary changes its hash and can make it unfindable.
        /// </summary>
        public StreamVolumeChangedEventArgs(ActionType type, DeviceRole role, StreamRedirectionId streamId, VolumeSetting data) {
            Type = type;
            Role = role;
            StreamId = streamId;
            Data = data;
        }
        public override bool Equals(object? obj) {
            return obj is StreamVolumeChangedEventArgs args &&
                   Type == args.Type &&
                   Role == args.Role &&
                   StreamId == args.StreamId &&
                   EqualityComparer<VolumeSetting>.Default.Equals(Data, args.Data);
        }
        public override int GetHashCode() {
            // Four mixing steps here against three in the other volume args; a null Data
            // contributes zero through the default comparer.
            int hashCode = -1865731821;
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + Role.GetHashCode();
            hashCode = hashCode * -1521134295 + StreamId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<VolumeSetting>.Default.GetHashCode(Data);
            return hashCode;
        }
    }
}
