namespace QuaraTix.Models.Localization.QuaraTix.Settings;

/// <summary>
/// Contains localizations for the settings of the app.
/// </summary>
public record SettingsLocalizations
{
    /// <summary>
    /// Localizations for the <see cref="QuaraTix.Settings.Overlays"/> components.
    /// </summary>
    public Overlays.OverlaysLocalizations Overlays { get; set; }

    /// <summary>
    /// Localizations for the <see cref="QuaraTix.Settings.Shortcuts"/> components.
    /// </summary>
    public Shortcuts.ShortcutsLocalizations Shortcuts { get; set; }

    /// <summary>
    /// Creates a new instance of the <see cref="SettingsLocalizations"/> record.
    /// </summary>
    public SettingsLocalizations()
    {
        // Both groups are created up front, so a source that omits either section leaves an empty
        // group, not null, for callers.
        Overlays = new();
        Shortcuts = new();
    }
}
