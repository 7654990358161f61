/*
 * Immutable event data holding a device's mute state, master volume and identifier.
 */
namespace QuaraTix.Models.Events.AudioDeviceVolume;

public class AudioDeviceVolumeEventArgs(bool muted, float masterVolume, string id) : EventArgs
{
    public bool Muted { get; } = muted;

    public float MasterVolume { get; } = masterVolume;

    public string Id { get; } = id;
}
