namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDCLNT_BUFFERFLAGS values.
/// </summary>
[Flags]
public enum AudioClientBufferFlags
{
    None = 0,
    Silent = 0x2,
}
