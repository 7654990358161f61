/*
 * Lists the colors an overlay can be shown in.
 */
namespace QuaraTix.Models.Overlays {
    public enum OverlayColor {
        Blue,
        Red,
    }
}
