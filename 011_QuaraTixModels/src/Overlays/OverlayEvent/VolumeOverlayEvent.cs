using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

/// <summary>
/// Describes a volume overlay for a device role or a stream redirection, either of which may be
/// null, with the new level and direction of change. Equals, GetHashCode and Group use only Role
/// and RedirectionId. A new level or direction therefore does not distinguish two events.
/// </summary>
public class VolumeOverlayEvent(
    DeviceRole? role,
    StreamRedirectionId? redirectionId,
    float volume,
    OverlayVolumeDirection volumeDirection,
    ActionSource source) : IVolumeOverlayEvent
{
    public DeviceRole? Role { get; set; } = role;
    public StreamRedirectionId? RedirectionId { get; set; } = redirectionId;

    public float Volume { get; set; } = volume;
    public OverlayVolumeDirection VolumeDirection { get; set; } = volumeDirection;

    public OverlayEventType EventType => OverlayEventType.Volume;
    public ActionSource EventSource { get; set; } = source;
    public DateTime? LastShowTimeStamp { get; set; }

    /// <summary>
    /// Volume and VolumeDirection are ignored; a null Role matches only another null Role.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is VolumeOverlayEvent @event &&
               @event.Role == Role &&
               @event.RedirectionId == RedirectionId &&
               @event.EventType == EventType;
    }

    /// <summary>
    /// Matches the Equals fields, keeping hashing consistent with equality.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Role, RedirectionId, EventType);
    }

    /// <summary>
    /// Events with the same Role and RedirectionId, including both null, share a group key.
    /// </summary>
    public object Group()
    {
        return new
        {
            this.Role,
            this.RedirectionId
        };
    }
}
