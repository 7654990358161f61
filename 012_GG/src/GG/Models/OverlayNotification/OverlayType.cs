/*
 * Overlay kinds, where a plain notification is zero and the default.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayType
{
    Notification,
    Reminder,
    Alert,
    VolumeMute,
}
