/*
 * Event data for a volume change on a redirected stream's master level, compared by value over
 * action type, stream id and volume setting.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Volume {
    public class StreamMasterVolumeChangedEventArgs : EventArgs {
        public ActionType Type { get; set; }
        public StreamRedirectionId StreamId { get; set; }
        public VolumeSetting Data { get; set; }
        public StreamMasterVolumeChangedEventArgs(ActionType type, StreamRedirectionId streamId, VolumeSetting data) {
            Type = type;
            StreamId = streamId;
            Data = data;
        }
        /// <summary>
        /// StreamId is matched with ==, so whatever that operator means for StreamRedirectionId
        /// decides equality.
        /// </summary>
        public override bool Equals(object? obj) {
            return obj is StreamMasterVolumeChangedEventArgs args &&
                   Type == args.Type &&
                   StreamId == args.StreamId &&
                   EqualityComparer<VolumeSetting>.Default.Equals(Data, args.Data);
        }
        public override int GetHashCode() {
            int hashCode = -1865731821;
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + StreamId.GetHashCode();
            // The hash uses the same three fields as Equals, so equal instances hash alike; a
            // field added to one method must be added to the other.
            hashCode = hashCode * -1521134295 + EqualityComparer<VolumeSetting>.Default.GetHashCode(Data);
            return hashCode;
        }
    }
}
