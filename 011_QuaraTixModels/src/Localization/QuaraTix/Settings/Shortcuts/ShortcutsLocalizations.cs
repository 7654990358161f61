namespace QuaraTix.Models.Localization.QuaraTix.Settings.Shortcuts;

/// <summary>
/// Localizations for the <see cref="QuaraTix.Settings.Shortcuts"/> components.
/// </summary>
public record ShortcutsLocalizations
{
    /// <summary>
    /// The label for the volume down shortcut.
    /// </summary>
    public string VolumeDown { get; set; } = default!;

    /// <summary>
    /// The label for the volume up shortcut.
    /// </summary>
    public string VolumeUp { get; set; } = default!;
}
