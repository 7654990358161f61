/*
 * Screen corners and edges where an overlay notification can be placed.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayPosition
{
    TopRight,
    CenterRight,
    BottomRight,
    TopLeft,
    CenterLeft,
    BottomLeft,
}
