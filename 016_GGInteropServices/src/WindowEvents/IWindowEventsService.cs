using System.Threading.Tasks;

namespace GG.Interop.Services.WindowEvents;

/// <summary>
/// Interface for window events service that handles window-related events like waiting for app exit
/// and closing application windows.
/// </summary>
public interface IWindowEventsService
{
    /// <summary>
    /// Blocks the current thread until the app is exited.
    /// Will wait indefinitely until <see cref="StopWaiting"/> is called.
    /// </summary>
    public Task WaitForExit();

    /// <summary>
    /// Signal to stop waiting for app exit. Continues until no more exit waiters exist.
    /// </summary>
    public void StopWaiting();

    /// <summary>
    /// Gracefully closes all windows associated with this application.
    /// Associated windows are intended to be GG UI windows - HUBs and Flyouts.
    /// </summary>
    public void CloseAllAppWindows();
}
