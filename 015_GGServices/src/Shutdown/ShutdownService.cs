/*
 * Collects named shutdown callbacks and, on the first Shutdown call only, runs them in reverse
 * order of registration. Each callback runs as a thread-pool task bounded by its own timeout;
 * failures and timeouts are logged, not rethrown. Afterwards it closes the app windows and starts
 * a background task that waits the global timeout and then calls the exit action, which is
 * Environment.Exit(0) by default.
 */
using ILogger = SteelSeries.GG.Logging.ILogger;
using System.Globalization;
using GG.Interop.Services.WindowEvents;

namespace GG.Services.Shutdown;

public class ShutdownEvent
{
    public string? Name { get; set; }
    public Action? Callback { get; set; }
    public TimeSpan Timeout { get; set; }
}

public static class ShutdownReasons
{
    public static readonly string SIGNAL = "signal";
    public static readonly string TERMINATE = "terminate";
    public static readonly string API = "api";
    public static readonly string OLD_GG_TERMINATED = "oldGG_terminated";
    public static readonly string TASKBAR = "taskbar";

}

public class ShutdownStackService : IShutdownStackService
{
    private readonly IWindowEventsService _windowEventsService;

    private readonly ILogger _logger;
    /// <summary>
    /// A Stack enumerates from the most recent push first: pushing A then B makes B run before A.
    /// </summary>
    private readonly Stack<ShutdownEvent> _callbacks;
    private readonly Action _exit;
    private readonly TimeSpan _globalTimeout;
    /// <summary>
    /// Guarded by _shutdownLock in Shutdown so only one caller proceeds past the check.
    /// </summary>
    private bool _isShuttingDown;
    private readonly object _shutdownLock = new object();

    private static readonly TimeSpan s_globalTimeout = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan s_defaultCallbackTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Defaults to exiting the process with code 0 after a 20-second global wait.
    /// </summary>
    public ShutdownStackService(IWindowEventsService windowEventsService, ILogger logger)
        : this(windowEventsService, logger, () => Environment.Exit(0), s_globalTimeout)
    {
    }

    /// <summary>
    /// Lets the exit action and the global wait be supplied, for example a no-op exit with a short
    /// timeout.
    /// </summary>
    public ShutdownStackService(IWindowEventsService windowEventsService, ILogger logger, Action exitFunc, TimeSpan globalTimeout)
    {
        _windowEventsService = windowEventsService;
        _logger = logger;
        _exit = exitFunc;
        _callbacks = new Stack<ShutdownEvent>();
        _globalTimeout = globalTimeout;
        _isShuttingDown = false;
    }

    public void Push(string name, Action callback)
    {
        // Uses the five-second default per-callback timeout.
        PushWithTimeout(name, s_defaultCallbackTimeout, callback);
    }

    public void PushWithTimeout(string name, TimeSpan timeout, Action callback)
    {
        _callbacks.Push(new ShutdownEvent
        {
            Name = name,
            Timeout = timeout,
            Callback = callback,
        });
    }

    public void Shutdown(string reason)
    {
        lock (_shutdownLock)
        {
            // Any later call returns here without running callbacks or scheduling another exit.
            if (_isShuttingDown)
            {
                return;
            }
            _isShuttingDown = true;
        }
        _logger.Information("Shutting down for: " + reason);

        foreach (var shutdownEvent in _callbacks)
        {
            if (shutdownEvent.Callback == null)
            {
                continue;
            }

            var task = Task.Run(() => shutdownEvent.Callback());
            // Handler exceptions are rethrown here as AggregateException; they are logged and
            // the remaining handlers and the exit still run.
            bool completed;
            try
            {
                // Wait returns false once the timeout elapses, and the loop then moves on without
                // waiting further for that task.
                completed = task.Wait(shutdownEvent.Timeout);
            }
            catch (AggregateException ex)
            {
                _logger.Error(CultureInfo.InvariantCulture, $"Shutdown handler {shutdownEvent.Name} failed: {ex.InnerException?.Message ?? ex.Message}");
                continue;
            }
            if (completed)
            {
                _logger.Debug(CultureInfo.InvariantCulture, $"Shutdown handler {shutdownEvent.Name} completed");
            }
            else
            {
                _logger.Error(CultureInfo.InvariantCulture, $"Shutdown handler {shutdownEvent.Name} timed out after {shutdownEvent.Timeout.TotalSeconds} seconds");
            }
        }
        _logger.Debug("All shutdown handlers have been called");

        // Close any remaining open windows
        _windowEventsService.CloseAllAppWindows();

        // Fire and forget: kill the process in the background after the global timeout.
        Task.Run(() => Kill());
    }

    public bool IsShuttingDown()
    {
        return _isShuttingDown;
    }

    private void Kill()
    {
        _logger.Debug(CultureInfo.InvariantCulture, $"Waiting for {_globalTimeout.TotalSeconds} seconds before exiting");
        // Blocks a pool thread for the whole global timeout, then exits whether or not the windows
        // have finished closing.
        Task.Delay(_globalTimeout).Wait();
        _logger.Debug(CultureInfo.InvariantCulture, $"Timeout of {_globalTimeout.TotalSeconds} reached, exiting");

        _exit();
    }
}
