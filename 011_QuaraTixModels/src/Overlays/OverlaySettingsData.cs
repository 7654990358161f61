/*
 * Holds one overlay's saved settings; IsEnabled stays false unless the data sets it.
 */
namespace QuaraTix.Models.Overlays;

public record OverlaySettingsData
{
    public string Name { get; set; } = null!;

    public string Localization { get; set; } = null!;

    public bool IsEnabled { get; set; } = false;

    public int Position { get; set; }
}
