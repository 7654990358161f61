namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDCLNT_STREAMOPTIONS values.
/// </summary>
[Flags]
public enum AudioClientStreamOptions
{
    None = 0,
    Raw = 0x1,
}
