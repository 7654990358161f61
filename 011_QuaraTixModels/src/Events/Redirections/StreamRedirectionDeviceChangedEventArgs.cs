/*
 * Event arguments pairing a stream redirection id with a device id, which may be null.
 */
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.Redirections;

public class StreamRedirectionDeviceChangedEventArgs(StreamRedirectionId id, string? deviceId) : EventArgs
{
    public StreamRedirectionId StreamRedirectionId { get; } = id;
    public string? DeviceId { get; } = deviceId;
}
