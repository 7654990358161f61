/*
 * Event data tying a single float volume to a StreamRedirectionId; unlike the classic variant, no
 * previous value is carried.
 */
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Volume;

public class StreamMasterVolumeChangedEventArgs : EventArgs
{
    public StreamRedirectionId StreamId { get; set; }

    public float Volume { get; set; }

    public StreamMasterVolumeChangedEventArgs(StreamRedirectionId streamId, float volume)
    {
        StreamId = streamId;
        Volume = volume;
    }
}
