namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDCLNT_SHAREMODE values.
/// </summary>
public enum AudioClientShareMode
{
    Shared = 0,
    Exclusive = 1,
}
