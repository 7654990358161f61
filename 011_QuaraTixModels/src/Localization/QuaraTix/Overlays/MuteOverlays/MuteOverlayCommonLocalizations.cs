namespace QuaraTix.Models.Localization.QuaraTix.Overlays.MuteOverlays;

/// <summary>
/// Common localizations for the mute/unmute overlay.
/// </summary>
public record MuteOverlayCommonLocalizations
{
    /// <summary>
    /// The title to show in the overlay.
    /// </summary>
    public string Title { get; set; } = default!;
}
