/*
 * Tells whether an overlay's device change goes to the next or previous device.
 */
namespace QuaraTix.Models.Overlays {
    public enum OverlayDeviceChangeDirection {
        Next,
        Previous,
    }
}
