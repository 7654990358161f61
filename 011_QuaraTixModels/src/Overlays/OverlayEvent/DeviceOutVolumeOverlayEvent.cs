/*
 * Describes an overlay for a feature's output volume, with the new level, its direction and the
 * action source. Equality and grouping look only at Feature, so events for one feature match
 * whatever their volume or direction.
 */
using QuaraTix.Models.Features;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

public class DeviceOutVolumeOverlayEvent(
    Feature feature,
    float volume,
    OverlayVolumeDirection volumeDirection,
    ActionSource source) : IVolumeOverlayEvent
{
    public Feature Feature { get; set; } = feature;
    public float Volume { get; set; } = volume;

    public OverlayEventType EventType => OverlayEventType.DeviceOutVolume;
    public ActionSource EventSource { get; set; } = source;
    public DateTime? LastShowTimeStamp { get; set; }
    public OverlayVolumeDirection VolumeDirection { get; set; } = volumeDirection;

    /// <summary>
    /// Volume and VolumeDirection are ignored; only Feature can differ between instances, because
    /// EventType is constant here.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is DeviceOutVolumeOverlayEvent @event &&
               @event.Feature == Feature &&
               @event.EventType == EventType;
    }

    /// <summary>
    /// Hashes exactly the fields Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Feature, EventType);
    }

    /// <summary>
    /// Events for the same Feature yield equal anonymous keys.
    /// </summary>
    public object Group()
    {
        return new
        {
            this.Feature
        };
    }
}
