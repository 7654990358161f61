namespace QuaraTix.Models.Localization.QuaraTix.Settings.Overlays;

/// <summary>
/// Localizations for the <see cref="QuaraTix.Settings.Overlays"/> components.
/// </summary>
public record OverlaysLocalizations
{
    /// <summary>
    /// The message to show when pressing the volume up/down buttons.
    /// </summary>
    public string Volume { get; set; } = default!;

    /// <summary>
    /// The message to show when the user changes the default device.
    /// </summary>
    public string DeviceChange { get; set; } = default!;
}
