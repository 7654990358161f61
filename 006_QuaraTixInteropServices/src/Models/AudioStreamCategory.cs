namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// AUDIO_STREAM_CATEGORY values.
/// </summary>
public enum AudioStreamCategory
{
    Other = 0,
    Media = 11,
}
