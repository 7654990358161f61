using System.Numerics;
using System.Text.Json.Serialization;

namespace GG.Models.InputLib;

/// <summary>
/// One recorded step sent to the clients: a device event, or a DELAY step whose Data is the wait
/// in milliseconds. EventNum numbers the steps of one recording from 1.
/// </summary>
public record DeviceEventRecording
{
    [JsonPropertyName("eventNum")] public int EventNum { get; set; }

    [JsonPropertyName("function")] public byte Function { get; set; }

    [JsonPropertyName("page")] public byte Page { get; set; }

    [JsonPropertyName("code")] public ushort Code { get; set; }

    [JsonPropertyName("data")] public uint Data { get; set; }

    [JsonPropertyName("timestamp")] public uint Timestamp { get; set; }

    public DeviceEventRecording(DeviceEvent deviceEvent)
    {
        Function = deviceEvent.Function;
        Page = deviceEvent.Page;
        Code = deviceEvent.Code;
        Data = deviceEvent.Data;
        Timestamp = deviceEvent.Timestamp;
    }

    /// <summary>
    /// A mouse button event carries its button as a bit in Code (bit 0 is button 1); the clients
    /// get the button number instead.
    /// </summary>
    public void ConvertEvtToButtonNumbers()
    {
        if (Function == (byte)DeviceEventFunction.MOUSE_BUTTON && Code != 0)
        {
            Code = (ushort)(BitOperations.TrailingZeroCount(Code) + 1);
        }
    }
}
