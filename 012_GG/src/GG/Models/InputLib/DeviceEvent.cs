namespace GG.Models.InputLib;

/// <summary>
/// One HID input event from InputLib (the managed copy of the interop struct).
/// </summary>
public record DeviceEvent
{
    public byte Function { get; set; }
    public byte Page { get; set; }
    public ushort Code { get; set; }
    public uint Data { get; set; }
    public uint Timestamp { get; set; }
}
