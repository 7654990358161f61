/*
 * Watches one process's move from a source device to a target device for a fixed time window.
 * Success is raised once a session close on the source and a session open on the target are both
 * seen for that process, in either order. If the timer ends first without both, failure is raised.
 * The session handlers and the timer callback share one lock over the two flags. Disposal detaches
 * the handlers and disposes the timer but raises nothing.
 */
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.AudioSessions;
using System.Timers;

namespace QuaraTix.Services.AudioDeviceRouting.Watchers;

public class RoutingWatcher : IRoutingWatcher, IDisposable
{
    private readonly IAudioSessionService _audioSessionService;
    private readonly System.Timers.Timer _timer = new();
    private readonly int _processId;
    private readonly string _sourceDeviceId;
    private readonly string _targetDeviceId;
    private readonly object _lock = new();
    private bool _sessionClosed;
    private bool _sessionOpened;
    private bool _disposed;

    public event EventHandler<AudioSessionRoutedEventArgs> AudioSessionRouted;
    public RoutingWatcher(
        IAudioSessionService audioSessionService,
        int processId,
        string sourceDeviceId,
        string targetDeviceId,
        TimeSpan watchDuration)
    {
        _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
        // An empty or whitespace id fails here with ArgumentNullException.
        _sourceDeviceId = !string.IsNullOrWhiteSpace(sourceDeviceId)
            ? sourceDeviceId
            : throw new ArgumentNullException(nameof(sourceDeviceId));
        _targetDeviceId = !string.IsNullOrWhiteSpace(targetDeviceId)
            ? targetDeviceId
            : throw new ArgumentNullException(nameof(targetDeviceId));
        _processId = processId;

        _audioSessionService.SessionOpened += OnSessionOpened;
        _audioSessionService.SessionClosed += OnSessionClosed;

        // The timer fires once after watchDuration; AutoReset is turned off so the check runs a
        // single time when the watch duration ends.
        _timer.AutoReset = false;
        _timer.Interval = watchDuration.TotalMilliseconds;
        _timer.Elapsed += OnTimerEnded;
        _timer.Start();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _disposed makes repeated calls harmless. Handlers are detached only on the disposing path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed) 
        {
            if (disposing)
            {
                _timer.Elapsed -= OnTimerEnded;
                _timer.Dispose();
                _audioSessionService.SessionClosed -= OnSessionClosed;
                _audioSessionService.SessionOpened -= OnSessionOpened;
            }
            _disposed = true;
        }
    }

    private void OnTimerEnded(object sender, ElapsedEventArgs e)
    {
        lock (_lock)
        {
            // If both events were already seen, a late timer raises nothing. Example: close at 100
            // ms and open at 300 ms raise success at 300; the timer at 500 stays silent.
            if(!_sessionClosed || !_sessionOpened)
            {
                AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, hasFailed: true));
            }
        }
    }

    private void OnSessionOpened(object sender, AudioSessionEventArgs e)
    {
        lock (_lock)
        {
            // Only opens of this process on the target device count.
            if (e.AudioSession.ProcessId == _processId && e.DeviceId == _targetDeviceId)
            {
                _sessionOpened = true;
                if (_sessionClosed) 
                {
                    AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, hasFailed: false));
                }
            }
        }
    }

    private void OnSessionClosed(object sender, AudioSessionEventArgs e)
    {
        lock (_lock)
        {
            // Only closes of this process on the source device count.
            if (e.AudioSession.ProcessId == _processId && e.DeviceId == _sourceDeviceId)
            {
                _sessionClosed = true;
                if (_sessionOpened)
                {
                    AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, hasFailed: false));
                }
            }
        }
    }
}
