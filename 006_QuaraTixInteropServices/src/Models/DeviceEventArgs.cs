/*
 * Event data carrying only a device ID, settable after construction.
 */
using System;

namespace QuaraTix.Interop.Services.Models;

public class DeviceEventArgs : EventArgs
{
    public DeviceEventArgs(string id)
    {
        DeviceID = id;
    }

    public string DeviceID { get; set; }
}
