using System;
using SteelSeries.GG.Logging;

namespace GG.Interop.Services.WindowEvents;

/// <summary>
/// Hwnd is the newly focused window reported by the event.
/// </summary>
public class FocusWindowChangedEventArgs : EventArgs
{
    public nint Hwnd { get; }
    public FocusWindowChangedEventArgs(nint hwnd) => Hwnd = hwnd;
}

/// <summary>
/// Dispose must be called to stop the event source after use.
/// </summary>
public interface IFocusWindowEventsService : IDisposable
{
    event EventHandler<FocusWindowChangedEventArgs> FocusWindowChanged;
}
