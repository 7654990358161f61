/*
 * Event data that pairs an audio session with a device identifier; both properties remain
 * settable.
 */
using QuaraTix.Models.DeviceRouting;

namespace QuaraTix.Models.Events.AudioSessions;

public class AudioSessionEventArgs(string deviceId, AudioSession audioSession) : EventArgs
{
    public string DeviceId { get; set; } = deviceId;

    public AudioSession AudioSession { get; set; } = audioSession;
}
