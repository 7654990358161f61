/*
 * Event data pairing a device ID with a State value, both given to the constructor and settable
 * afterwards.
 */
using System;

using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Interop.Services.Models;

public class DeviceStateEventArgs : EventArgs
{
    public DeviceStateEventArgs(string deviceID, State state)
    {
        DeviceID = deviceID;
        State = state;
    }

    public string DeviceID { get; set; }
    public State State { get; set; }
}
