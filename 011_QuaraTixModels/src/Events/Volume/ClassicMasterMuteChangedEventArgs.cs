/*
 * Event data holding a single mute flag, set at construction and writable later.
 */
namespace QuaraTix.Models.Events.Volume;

public class ClassicMasterMuteChangedEventArgs : EventArgs
{
    public bool IsMuted { get; set; }

    public ClassicMasterMuteChangedEventArgs(bool isMuted)
    {
        IsMuted = isMuted;
    }
}
