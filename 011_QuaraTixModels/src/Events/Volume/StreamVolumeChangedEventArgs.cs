/*
 * Volume-change event data pairing a device role and stream redirection id with the new volume,
 * all publicly settable.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Volume
{
    public class StreamVolumeChangedEventArgs(DeviceRole role, StreamRedirectionId streamId, float volume) : EventArgs
    {
        public DeviceRole Role { get; set; } = role;

        public StreamRedirectionId StreamId { get; set; } = streamId;

        public float Volume { get; set; } = volume;
    }
}
