using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

/// <summary>
/// Describes a mute overlay for a device role or a stream redirection; either identifier may be
/// null. Equality, hashing and grouping all use Role and RedirectionId together, so mute state,
/// volume and source never separate two events.
/// </summary>
public class MuteOverlayEvent(
    DeviceRole? role,
    StreamRedirectionId? redirectionId,
    bool isMuted,
    float volume,
    ActionSource source)
    : IMuteOverlayEvent
{
    /// <summary>
    /// Nullable; two events with null Role compare equal on this field.
    /// </summary>
    public DeviceRole? Role { get; set; } = role;

    public StreamRedirectionId? RedirectionId { get; set; } = redirectionId;
    public bool IsMuted { get; set; } = isMuted;
    public float Volume { get; set; } = volume;

    public OverlayEventType EventType => OverlayEventType.Mute;
    public ActionSource EventSource { get; set; } = source;
    public DateTime? LastShowTimeStamp { get; set; }

    /// <summary>
    /// Two events with both identifiers null are equal to each other, yet not equal to one with a
    /// role set.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is MuteOverlayEvent @event &&
               @event.Role == Role &&
               @event.RedirectionId == RedirectionId &&
               @event.EventType == EventType;
    }

    /// <summary>
    /// Combines the same fields Equals compares, so equal events hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Role, RedirectionId, EventType);
    }

    /// <summary>
    /// Anonymous key compared by value over both identifiers, nulls included.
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
