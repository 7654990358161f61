namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDCLNT_SESSIONFLAGS values.
/// </summary>
[Flags]
public enum AudioClientSessionFlags : uint
{
    None = 0,
    DisplayHide = 0x20000000,
}
