namespace GG.Models.OverlayNotification;

/// <summary>
/// Represents an overlay list - containing a Dictionary of overlay settings and product overlay settings  
/// </summary>
public sealed record Overlays {
    /// <summary>
    /// Unlike OverlaySettingsData, this has no JSON attributes, so its keys follow the property
    /// names.
    /// </summary>
    public Dictionary<string, List<OverlaySetting>> Settings { get; set; } = new();
    public List<ProductOverlaySetting> ProductSettings { get; set; } = new();
}
