/*
 * Event arguments for a classic redirection changing device, carrying its id plus the old and new
 * device ids, either of which may be null.
 */
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Redirections;

public class ClassicRedirectionDeviceChangedEventArgs(RedirectionId id, string? oldDeviceId, string? newDeviceId) : EventArgs
{
    public RedirectionId Id { get; } = id;
    public string? OldDeviceId { get; } = oldDeviceId;
    public string? NewDeviceId { get; } = newDeviceId;
}
