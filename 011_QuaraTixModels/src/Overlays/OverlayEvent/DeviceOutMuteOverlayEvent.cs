/*
 * Describes an overlay for muting a feature's output device. Two instances count as equal when
 * their Features match, since EventType is fixed per class. IsMuted, Volume, source and timestamp
 * are not compared. Group keys on Feature alone.
 */
using QuaraTix.Models.Features;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

public class DeviceOutMuteOverlayEvent(Feature feature, bool isMuted, float volume, ActionSource source)
    : IMuteOverlayEvent
{
    public Feature Feature { get; set; } = feature;
    public bool IsMuted { get; set; } = isMuted;
    public float Volume { get; set; } = volume;

    public OverlayEventType EventType => OverlayEventType.DeviceOutMute;
    public ActionSource EventSource { get; set; } = source;
    public DateTime? LastShowTimeStamp { get; set; }

    /// <summary>
    /// Mute state and volume are left out, so a newer event for the same feature equals an older
    /// one.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is DeviceOutMuteOverlayEvent @event &&
               @event.Feature == Feature &&
               @event.EventType == EventType;
    }

    /// <summary>
    /// Uses the same fields as Equals, keeping equal instances on equal hash codes.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Feature, EventType);
    }

    /// <summary>
    /// Anonymous object compared by value, so every event for one Feature shares a key.
    /// </summary>
    public object Group()
    {
        return new
        {
            this.Feature
        };
    }
}
