/*
 * Event data wrapping one DeviceConnectionData record that cannot be replaced after construction.
 */
namespace QuaraTix.Models.Events.DeviceConnection;

public class DeviceConnectionEventArgs(DeviceConnectionData deviceConnection) : EventArgs
{
    public DeviceConnectionData DeviceConnection { get; } = deviceConnection;
}
