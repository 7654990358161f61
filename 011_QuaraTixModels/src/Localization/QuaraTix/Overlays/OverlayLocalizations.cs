namespace QuaraTix.Models.Localization.QuaraTix.Overlays;

/// <summary>
/// Localizations for the overlays used in this app.
/// </summary>
public record OverlayLocalizations
{
    /// <summary>
    /// The localizations for the mute/unmute overlay.
    /// </summary>
    public MuteOverlays.MuteOverlayLocalizations MuteOverlay { get; set; }

    /// <summary>
    /// The localizations for the multiple actions overlay.
    /// </summary>
    public MultipleActionsOverlay.MultipleActionsOverlayLocalizations MultipleActionsOverlay { get; set; }

    /// <summary>Creates a new instance of the <see cref="OverlayLocalizations"/> record.</summary>
    public OverlayLocalizations()
    {
        // Both groups start filled, so code that reads nested titles never meets a null group when
        // a source leaves a section out.
        MuteOverlay = new();
        MultipleActionsOverlay = new();
    }
}
