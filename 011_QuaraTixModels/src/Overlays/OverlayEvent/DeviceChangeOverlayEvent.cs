/*
 * Describes an overlay shown when the device for a role changes, carrying the role, change
 * direction, device name and where the action came from. Because it is a record, Equals compares
 * every property, including DeviceName and LastShowTimeStamp.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Overlays.OverlayEvent;

public record DeviceChangeOverlayEvent : IOverlayEvent
{
    public DeviceChangeOverlayEvent(DeviceRole role, OverlayDeviceChangeDirection direction, string deviceName, ActionSource source)
    {
        Role = role;
        Direction = direction;
        DeviceName = deviceName;
        EventSource = source;
    }

    public DeviceRole Role { get; set; }
    public OverlayDeviceChangeDirection Direction { get; set; }
    public string DeviceName { get; set; }
    /// <summary>
    /// Fixed per class, so every instance reports the same event type.
    /// </summary>
    public OverlayEventType EventType => OverlayEventType.DeviceChange;
    public ActionSource EventSource { get; set; }
    public DateTime? LastShowTimeStamp { get; set; }
    /// <summary>
    /// Anonymous objects compare by member values, so events with equal Role and Direction produce
    /// equal group keys.
    /// </summary>
    public object Group()
    {
        return new
        {
            this.Role,
            this.Direction
        };
    }
}
