using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

/// <summary>
/// Shared shape for overlay events; EventType picks which derived interface applies.
/// </summary>
public interface IOverlayEvent
{
    /// Returns the event type of the overlay event.
    OverlayEventType EventType { get; }

    /// Source of the event. E.g. hardware, user gesture
    ActionSource EventSource { get; set; }

    /// When was the event last triggered
    DateTime? LastShowTimeStamp { get; set; }

    /// Group events together. E.g. all device gain change events grouped for rate limiting reasons.
    object Group();
}

public interface IVolumeOverlayEvent : IOverlayEvent
{
    /// Absolute volume value
    float Volume { get; set; }

    public OverlayVolumeDirection VolumeDirection { get; set; }
}

/// <summary>
/// Volume is carried here as well, though only IsMuted matters for a mute event.
/// </summary>
public interface IMuteOverlayEvent : IOverlayEvent
{
    /// Is the channel muted
    bool IsMuted { get; set; }

    /// Absolute volume value (irrelevant)
    float Volume { get; set; }
}

/// Event types
public enum OverlayEventType
{
    /// <summary>
    /// Adding members at the end keeps the existing numeric values unchanged.
    /// </summary>
    Volume,
    Mute,
    DeviceOutVolume,
    DeviceOutMute,
    DeviceChange,
}
