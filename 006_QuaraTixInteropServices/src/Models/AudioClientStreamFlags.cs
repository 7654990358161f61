namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDCLNT_STREAMFLAGS values; the session flags share the same double word.
/// </summary>
[Flags]
public enum AudioClientStreamFlags : uint
{
    None = 0,
    Loopback = 0x00020000,
    EventCallback = 0x00040000,
    SrcDefaultQuality = 0x08000000,
    AutoConvertPcm = 0x80000000,
}
