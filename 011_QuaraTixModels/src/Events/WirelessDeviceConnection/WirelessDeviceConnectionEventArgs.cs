/*
 * Event data wrapping one WirelessDeviceConnectionData; its getter-only property is fixed at
 * construction, unlike the settable event args.
 */
namespace QuaraTix.Models.Events.WirelessDeviceConnection;

public class WirelessDeviceConnectionEventArgs : EventArgs
{
    public WirelessDeviceConnectionData WirelessDeviceConnection { get; }

    public WirelessDeviceConnectionEventArgs(WirelessDeviceConnectionData wirelessDeviceConnection)
        => WirelessDeviceConnection = wirelessDeviceConnection;
}
