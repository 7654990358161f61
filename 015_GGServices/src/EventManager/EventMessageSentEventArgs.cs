/*
 * Carries the message EventManagerService just sent to MessageSent subscribers.
 */
using GG.Models.Eventing;

namespace GG.Services.EventManager;

public sealed class EventMessageSentEventArgs : EventArgs
{
    public required EventMessage Message { get; set; }
}
