/*
 * Implements IProgress by running the given callback inline on whichever thread calls Report.
 */
namespace GG.Models.AppUpdate;

public sealed class SynchronousProgress<T> : IProgress<T>
{
    private readonly Action<T> _action;

    public SynchronousProgress(Action<T> action)
    {
        this._action = action;
    }

    public void Report(T value)
    {
        _action(value);
    }
}
