/*
 * Display flags and a bitmap id for one taskbar menu item; all four are required, so every object
 * initializer must set each.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Taskbar;

public record MenuItemStyle
{
    [JsonPropertyName("checkmark")]
    public required bool Checkmark { get; set; }

    [JsonPropertyName("grayedOut")]
    public required bool GrayedOut { get; set; }

    [JsonPropertyName("clickDisabled")]
    public required bool ClickDisabled { get; set; }

    [JsonPropertyName("menuBitmap")]
    public required MenuBitmapId MenuBitmap { get; set; }
}
