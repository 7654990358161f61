// Stand-ins for the Windows window event sources on systems without a desktop.
// WindowEventsStandIn (IWindowEventsService): WaitForExit ends when StopWaiting is called; GG opens
// no app windows here, so there are none to close. FocusWindowEventsStandIn
// (IFocusWindowEventsService): no window ever takes the focus here; RaiseFocusWindowChanged reports
// one as the system would.
using GG.Interop.Services.WindowEvents;

namespace OSStandIns;

public class WindowEventsStandIn : IWindowEventsService
{
    private readonly TaskCompletionSource _exit = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task WaitForExit() => _exit.Task;

    public void StopWaiting() => _exit.TrySetResult();

    public void CloseAllAppWindows()
    {
    }
}

public class FocusWindowEventsStandIn : IFocusWindowEventsService
{
    public event EventHandler<FocusWindowChangedEventArgs> FocusWindowChanged;

    public void RaiseFocusWindowChanged(nint hwnd) => FocusWindowChanged?.Invoke(this, new FocusWindowChangedEventArgs(hwnd));

    public void Dispose() => FocusWindowChanged = null;
}
