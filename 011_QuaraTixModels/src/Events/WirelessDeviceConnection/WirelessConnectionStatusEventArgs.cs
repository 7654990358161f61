/*
 * Event data pairing a string id with a connected flag; the id is stored as given, without checks.
 */
namespace QuaraTix.Models.Events.WirelessDeviceConnection;

public class WirelessConnectionStatusEventArgs : EventArgs
{
    public string Id { get; set; }

    public bool IsConnected { get; set; }

    public WirelessConnectionStatusEventArgs(string id, bool isConnected)
    {
        Id = id;
        IsConnected = isConnected;
    }
}
