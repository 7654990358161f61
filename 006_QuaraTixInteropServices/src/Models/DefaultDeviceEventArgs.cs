/*
 * Event data carrying a device ID together with the default role and data flow it concerns, all
 * settable after construction.
 */
using System;

using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Interop.Services.Models;

public class DefaultDeviceEventArgs : EventArgs
{
    public DefaultDeviceEventArgs(string id, DeviceDefaultRoles role, DeviceDataFlow dataFlow)
    {
        DeviceID = id;
        Role = role;
        DataFlow = dataFlow;
    }

    public string DeviceID { get; set; }
    public DeviceDefaultRoles Role { get; set; }
    public DeviceDataFlow DataFlow { get; set; }
}
