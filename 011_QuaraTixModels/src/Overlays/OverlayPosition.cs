/*
 * Six places for an overlay: top, center or bottom, on the right or left.
 */
namespace QuaraTix.Models.Overlays {
    public enum OverlayPosition {
        TopRight,
        CenterRight,
        BottomRight,
        TopLeft,
        CenterLeft,
        BottomLeft,
    }
}
