/*
 * Kinds of overlay; with no explicit values, Notification is 0 and Feedback is 3.
 */
namespace QuaraTix.Models.Overlays {
    public enum OverlayType {
        Notification,
        Reminder,
        Alert,
        Feedback,
    }
}
