/*
 * Event arguments reporting whether a stream redirection is enabled for one device role; all three
 * values are read-only after construction.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Redirections;

public class StreamRedirectionIsEnabledChangedEventArgs(StreamRedirectionId id, DeviceRole role, bool isEnabled) : EventArgs
{
    public StreamRedirectionId StreamRedirectionId { get; } = id;
    public DeviceRole Role { get; } = role;
    public bool IsEnabled { get; } = isEnabled;
}
