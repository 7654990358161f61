/*
 * Carries the device role whose audio player stopped; the role is set once in the constructor and
 * is read-only afterward.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Events.AudioSamples;

public class AudioPlayerStoppedEventArgs : EventArgs
{
    public DeviceRole DeviceRole { get; }

    public AudioPlayerStoppedEventArgs(DeviceRole deviceRole) {
        DeviceRole = deviceRole;
    }
}
