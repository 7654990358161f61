namespace QuaraTix.Interop.Services.Models;

/// <summary>
/// The form factor as the audio engine stores it, an int setting.
/// </summary>
public enum FormFactor
{
    Headphones = 0,
    Speakers = 1,
}
