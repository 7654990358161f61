/*
 * Named event paired with an optional, untyped payload.
 */
namespace GG.Models.Eventing;

public record EventMessage
{
    public required string Event { get; set; }
    public object? Data { get; set; }
}
