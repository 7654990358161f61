/*
 * Tells whether the volume shown in an overlay went up or down.
 */
namespace QuaraTix.Models.Overlays {
    public enum OverlayVolumeDirection {
        Up,
        Down,
    }
}
