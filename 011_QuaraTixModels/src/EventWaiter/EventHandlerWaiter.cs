/*
 * Lets a caller block until an event fires: the wrapped handler runs the optional inner handler,
 * then sets an auto-reset event that WaitOne awaits for the timeout, given in milliseconds.
 */
namespace QuaraTix.Models.EventWaiter;

public sealed class EventHandlerWaiter<TEventArgs>
    where TEventArgs : EventArgs
{
    private readonly EventHandler<TEventArgs> _handler;
    private readonly TimeSpan _timeout;
    private readonly AutoResetEvent _event = new(false);

    public EventHandlerWaiter(EventHandler<TEventArgs>? handler = null, int timeout = DefaultTimeOut)
    {
        _timeout = TimeSpan.FromMilliseconds(timeout);
        _handler = new EventHandler<TEventArgs>((sender, e) =>
        {
            handler?.Invoke(sender, e);
            _event.Set();
        });
    }

    public static implicit operator EventHandler<TEventArgs>(EventHandlerWaiter<TEventArgs> handler) => handler?._handler!;
    /// <summary>
    /// False on timeout; a signal set earlier is kept and consumed by one wait.
    /// </summary>
    public bool WaitOne() => _event.WaitOne(_timeout);
    public EventHandler<TEventArgs> Handler => _handler;

    private const int DefaultTimeOut = 30;
}
