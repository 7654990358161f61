/*
 * Event data combining a DeviceRole, a StreamRedirectionId and a mute flag, naming both role and
 * stream of a mute change; all stay writable.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Volume;

public class StreamMuteChangedEventArgs : EventArgs
{
    public DeviceRole Role { get; set; }

    public StreamRedirectionId StreamId { get; set; }

    public bool IsMuted { get; set; }

    public StreamMuteChangedEventArgs(DeviceRole role, StreamRedirectionId streamId, bool isMuted)
    {
        Role = role;
        StreamId = streamId;
        IsMuted = isMuted;
    }
}
