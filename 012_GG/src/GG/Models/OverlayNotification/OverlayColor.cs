/*
 * Overlay notification colors, where Blue is zero and thus the default.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayColor
{
    Blue,
    Red,
}
