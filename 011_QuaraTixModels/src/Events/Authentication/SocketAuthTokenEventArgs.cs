/*
 * Record carrying a token string for socket authentication events.
 */
namespace QuaraTix.Models.Events.Authentication;

public record SocketAuthTokenEventArgs
{
    public string Token { get; set; }
}
