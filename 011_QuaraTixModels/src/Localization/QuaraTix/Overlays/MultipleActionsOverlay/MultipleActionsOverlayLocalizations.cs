namespace QuaraTix.Models.Localization.QuaraTix.Overlays.MultipleActionsOverlay;

/// <summary>
/// Localizations for the multiple actions overlay.
/// </summary>
public record MultipleActionsOverlayLocalizations
{
    /// <summary>
    /// The title for the multiple actions overlay.
    /// </summary>
    public string Title { get; set; } = default!;
}
