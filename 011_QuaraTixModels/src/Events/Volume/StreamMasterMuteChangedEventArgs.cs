/*
 * Event data tying a mute flag to a StreamRedirectionId, letting a handler tell which stream the
 * change belongs to; both stay writable.
 */
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Volume;

public class StreamMasterMuteChangedEventArgs : EventArgs
{
    public StreamRedirectionId StreamId { get; set; }

    public bool IsMuted { get; set; }

    public StreamMasterMuteChangedEventArgs(StreamRedirectionId streamId, bool isMuted)
    {
        StreamId = streamId;
        IsMuted = isMuted;
    }
}
