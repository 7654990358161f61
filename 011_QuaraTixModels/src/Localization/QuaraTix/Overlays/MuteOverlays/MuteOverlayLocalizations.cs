namespace QuaraTix.Models.Localization.QuaraTix.Overlays.MuteOverlays;

/// <summary>
/// Localizations for the mute/unmute overlay.
/// </summary>
public record MuteOverlayLocalizations
{
    /// <summary>
    /// Localizations for the state when muted.
    /// </summary>
    public MuteOverlayCommonLocalizations Muted { get; set; }

    /// <summary>
    /// Localizations for the state when unmuted.
    /// </summary>
    public MuteOverlayCommonLocalizations Unmuted { get; set; }

    /// <summary>Creates a new instance of the <see cref="MuteOverlayLocalizations"/> record.</summary>
    public MuteOverlayLocalizations()
    {
        // Muted and Unmuted start as separate instances, so setting one state's Title never
        // changes the other's. Each Title still starts null.
        Muted = new();
        Unmuted = new();
    }
}
