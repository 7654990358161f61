/*
 * Overlay notification priorities that rise from Normal at zero.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayPriority
{
    Normal,
    High,
    Urgent,
}
