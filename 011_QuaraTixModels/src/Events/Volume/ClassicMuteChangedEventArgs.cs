/*
 * Event data holding a mute flag for one DeviceRole, both given to the constructor and writable
 * afterwards.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Events.Volume;

public class ClassicMuteChangedEventArgs : EventArgs
{
    public DeviceRole Role { get; set; }

    public bool IsMuted { get; set; }

    public ClassicMuteChangedEventArgs(DeviceRole role, bool isMuted)
    {
        Role = role;
        IsMuted = isMuted;
    }
}
