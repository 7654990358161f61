/*
 * Reports which application has the foreground window. It listens to focus-change events and
 * debounces them with a one-shot timer, so only the last window handle seen within the delay is
 * examined. When the timer fires, a new detection task starts and the previous one is cancelled,
 * with its token source disposed once it finishes. The detection resolves a visible window, asks
 * the window parser for app details, and sends a ForegroundAppChangeMessage to the service group.
 * The pending handle, timer, current task and token source are shared and guarded by
 * _detectionLock. Errors are logged once per instance.
 */
using GG.Interop.Services.WindowEvents;
using GG.Interop.Services.WindowManagement;
using GG.Models.WebSocket.Events;
using GG.Services.AppWindowParser;
using GG.Services.Socket.Server;
using SteelSeries.GG.Logging;

namespace GG.Services.ForegroundAppDetection;

public class ForegroundAppDetectionService : IForegroundAppDetectionService, IDisposable
{
    /// <summary>
    /// Example: focus changes at 0, 100 and 200 ms reset the timer each time, so detection runs
    /// once at about 450 ms, using the handle from the 200 ms change.
    /// </summary>
    private static readonly TimeSpan s_applicationDetectDebounceDelay = TimeSpan.FromMilliseconds( 250 );

    private readonly ILogger _logger;
    private readonly IFocusWindowEventsService _focusWindowEventsService;
    private readonly IWindowManagementService _windowManagementService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly IAppWindowParserService _appWindowParserService;
    private readonly object _detectionLock = new();
    private readonly object _errorLock = new();

    /// <summary>
    /// Created lazily on the first non-zero focus change and never periodic. After that it is only
    /// re-armed with Change.
    /// </summary>
    private Timer? _debounceTimer;
    /// <summary>
    /// The token source and the task in the next field always describe the same detection run. Both
    /// are swapped together under _detectionLock.
    /// </summary>
    private CancellationTokenSource _currentDetectionCancellationTokenSource = new();
    private Task _currentDetectionTask = Task.CompletedTask;
    /// <summary>
    /// Overwritten by every focus change; only the value present when the timer fires is used.
    /// </summary>
    private IntPtr _pendingHwnd = IntPtr.Zero;

    /// <summary>
    /// Guarded by _errorLock and never reset, so at most one detection error is logged over the
    /// service's lifetime.
    /// </summary>
    private bool _oneErrorLogged;
    private bool _disposed;

    public ForegroundAppDetectionService( ILogger logger,
                                          IFocusWindowEventsService focusWindowEventsService,
                                          IWindowManagementService windowManagementService,
                                          IWebSocketConnectionManager webSocketConnectionManager,
                                          IAppWindowParserService appWindowParserService )
    {
        _logger = logger ?? throw new ArgumentNullException( nameof( logger ) );
        _focusWindowEventsService = focusWindowEventsService ?? throw new ArgumentNullException( nameof( focusWindowEventsService ) );
        _windowManagementService = windowManagementService ?? throw new ArgumentNullException( nameof( windowManagementService ) );
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException( nameof( webSocketConnectionManager ) );
        _appWindowParserService = appWindowParserService ?? throw new ArgumentNullException( nameof( appWindowParserService ) );
        _focusWindowEventsService.FocusWindowChanged += OnFocusWindowChanged;
    }

    #region IDisposable Implementation

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing )
    {
        if ( _disposed )
        {
            return;
        }

        // The flag is set first, so a second Dispose call returns immediately.
        _disposed = true;

        if ( !disposing )
        {
            return;
        }

        _focusWindowEventsService.FocusWindowChanged -= OnFocusWindowChanged;

        CancellationTokenSource cancellationTokenSourceToDispose;
        Task taskToWaitForCompletion;
        // The current token source and task are captured, and the timer is torn down, under the
        // same lock that HandleWindowFocusChanged uses to swap them.
        lock ( _detectionLock )
        {
            cancellationTokenSourceToDispose = _currentDetectionCancellationTokenSource;
            taskToWaitForCompletion = _currentDetectionTask;

            _debounceTimer?.Dispose();
            _debounceTimer = null;
        }

        cancellationTokenSourceToDispose.Cancel();
        // Cancels the running detection. Its token source is disposed only after the task has
        // finished, so the task never touches a disposed token.
        CancelAndDisposeWhenTaskCompletes( cancellationTokenSourceToDispose, taskToWaitForCompletion );
    }

    #endregion

    private void OnFocusWindowChanged( object? _sender, FocusWindowChangedEventArgs eventArgs )
    {
        try
        {
            var foregroundWindowHandle = eventArgs.Hwnd;
            // A zero handle is ignored entirely and does not restart the debounce countdown.
            if ( foregroundWindowHandle == IntPtr.Zero )
            {
                return;
            }

            lock ( _detectionLock )
            {
                _pendingHwnd = foregroundWindowHandle;

                if ( _debounceTimer is null )
                {
                    _debounceTimer = new Timer( OnDebouncedWindowFocusChange, null, s_applicationDetectDebounceDelay, Timeout.InfiniteTimeSpan );
                }
                else
                {
                    // Restarting the countdown pushes detection back by the full delay on each new
                    // focus change.
                    _debounceTimer.Change( s_applicationDetectDebounceDelay, Timeout.InfiniteTimeSpan );
                }
            }
        }
        catch ( Exception exception )
        {
            LogDetectionErrorOnce( exception.Message );
        }
    }

    private void OnDebouncedWindowFocusChange( object? _state )
    {
        try
        {
            // The task is discarded. RunDetectionTask catches its own exceptions, and this catch
            // covers failures while starting it.
            _ = HandleWindowFocusChanged();
        }
        catch ( Exception exception )
        {
            LogDetectionErrorOnce( exception.Message );
        }
    }

    private Task HandleWindowFocusChanged()
    {
        IntPtr pendingHwnd;
        Task previousDetectionTask;
        CancellationTokenSource previousDetectionCancellationTokenSource;
        Task currentDetectionTask;

        lock ( _detectionLock )
        {
            pendingHwnd = _pendingHwnd;

            previousDetectionTask = _currentDetectionTask;
            previousDetectionCancellationTokenSource = _currentDetectionCancellationTokenSource;

            _currentDetectionCancellationTokenSource = new CancellationTokenSource();
            // RunDetectionTask returns at its first await, so starting it here does no detection
            // work while _detectionLock is held.
            currentDetectionTask = RunDetectionTask( pendingHwnd, _currentDetectionCancellationTokenSource.Token );

            _currentDetectionTask = currentDetectionTask;
        }

        // The superseded run is cancelled outside the lock, and its token source is disposed when
        // it completes.
        CancelAndDisposeWhenTaskCompletes( previousDetectionCancellationTokenSource, previousDetectionTask );
        return currentDetectionTask;
    }

    private async Task RunDetectionTask( IntPtr hwnd, CancellationToken cancellationToken )
    {
        // Yield to the next turn of the event loop to unblock the caller
        await Task.Yield();

        try
        {
            // If the handle no longer refers to a visible window, the current foreground window is
            // used instead.
            if ( !_windowManagementService.IsWindowReallyVisible( hwnd ) )
            {
                hwnd = _windowManagementService.GetForegroundWindow();
            }

            // An OperationCanceledException raised here is swallowed below, because cancellation
            // only means a newer focus change or Dispose superseded this run.
            var windowInformationResult = await _appWindowParserService.GetWindowInformation( hwnd, cancellationToken ).ConfigureAwait( false );

            if ( windowInformationResult.Status == Models.AppWindowParser.WindowInformationStatus.Error )
            {
                var errorMessage = string.IsNullOrWhiteSpace( windowInformationResult.ErrorMessage )
                    ? "window parser error"
                    : windowInformationResult.ErrorMessage;

                LogDetectionErrorOnce( errorMessage );
                return;
            }

            // Statuses other than Error and Success end the run silently.
            if ( windowInformationResult.Status != Models.AppWindowParser.WindowInformationStatus.Success )
            {
                return;
            }

            var windowInformation = windowInformationResult.WindowInformation;
            var app = windowInformation.App;
            if ( string.IsNullOrWhiteSpace( app ) )
            {
                return;
            }

            // Skips sending if a newer detection or Dispose has already cancelled this run.
            if ( cancellationToken.IsCancellationRequested )
            {
                return;
            }

            var processId = windowInformation.Pid;
            // Falls back to the examined handle when the parser reports no app window. The uint
            // cast keeps the low 32 bits of the handle value.
            var windowHandle = windowInformation.AppHwnd == IntPtr.Zero ? hwnd : windowInformation.AppHwnd;
            var windowId = (uint)windowHandle.ToInt64();

            _logger.Debug( $"App detection. app: {app}, pid: {processId}, hwnd: {windowHandle}" );

            _webSocketConnectionManager.SendMessage(
                ForegroundAppChangeMessage.Build(
                    app,
                    processId,
                    windowId
                ),
                ConnectionGroup.Service
            );
        }
        catch ( OperationCanceledException )
        {
        }
        catch ( Exception exception )
        {
            LogDetectionErrorOnce( exception.Message );
        }
    }

    private void LogDetectionErrorOnce( string message )
    {
        lock ( _errorLock )
        {
            if ( _oneErrorLogged )
            {
                return;
            }

            // The flag is set under the lock while logging happens outside it, so concurrent
            // errors produce exactly one warning.
            _oneErrorLogged = true;
        }

        _logger.Warning( "Error detecting active application (only first error per session logged): " + message );
    }

    private static void CancelAndDisposeWhenTaskCompletes( CancellationTokenSource cancellationTokenSource, Task task )
    {
        cancellationTokenSource.Cancel();

        // An already finished task allows immediate disposal. Otherwise a continuation disposes
        // the source once the task ends, whether it succeeded, failed or was cancelled, and the
        // source is passed as state rather than captured.
        if ( task.IsCompleted )
        {
            cancellationTokenSource.Dispose();
            return;
        }

        _ = task.ContinueWith( static ( _, state ) =>
        {
            ( (CancellationTokenSource)state! ).Dispose();
        }, cancellationTokenSource, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default );
    }
}
