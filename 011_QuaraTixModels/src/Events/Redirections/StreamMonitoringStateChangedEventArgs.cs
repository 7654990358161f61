/*
 * Event arguments pairing a device id with whether stream monitoring is enabled.
 */
namespace QuaraTix.Models.Events.Redirections;

public class StreamMonitoringStateChangedEventArgs(string deviceId, bool isEnabled) : EventArgs
{
    public string DeviceId { get; } = deviceId;
    public bool IsEnabled { get; } = isEnabled;
}
