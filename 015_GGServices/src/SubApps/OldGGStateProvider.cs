/*
 * Holds a single running flag that one caller sets and others read; `volatile` makes each write
 * visible to other threads without a lock.
 */
namespace GG.Services.SubApps;

#region Concrete Implementation

public class OldGGStateProvider : IOldGGStateProvider, IOldGGStateSetter
{
    private volatile bool _isRunning;

    public bool IsOldGGRunning()
    {
        return _isRunning;
    }

    public void SetOldGGRunning(bool isRunning)
    {
        _isRunning = isRunning;
    }
}

#endregion
