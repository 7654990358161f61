/*
 * Carries a device id, possibly null, and an enabled flag for a stream-monitoring state change.
 */
namespace QuaraTix.Services.Redirections;

public class StreamMonitoringStateChangedEventArgs : EventArgs
{
    public StreamMonitoringStateChangedEventArgs(string? deviceId, bool isEnabled)
    {
        DeviceId = deviceId;
        IsEnabled = isEnabled;
    }

    public string? DeviceId { get; }

    public bool IsEnabled { get; }
}
