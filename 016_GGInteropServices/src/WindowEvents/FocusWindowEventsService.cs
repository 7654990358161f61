using System;
using SteelSeries.GG.Logging;

namespace GG.Interop.Services.WindowEvents;

/// <summary>
/// Window is the newly focused window reported by the event.
/// </summary>
public class FocusWindowChangedEventArgs : EventArgs
{
    public IAppWindow Window { get; }
    public FocusWindowChangedEventArgs(IAppWindow window) => Window = window;
}

/// <summary>
/// Dispose must be called to stop the event source after use.
/// </summary>
public interface IFocusWindowEventsService : IDisposable
{
    event EventHandler<FocusWindowChangedEventArgs> FocusWindowChanged;
}
