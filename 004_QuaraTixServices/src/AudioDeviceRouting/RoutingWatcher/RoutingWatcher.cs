namespace QuaraTix.Services.AudioDeviceRouting.RoutingWatcher
{
  using System;
  using System.Timers;
  using QuaraTix.Models.Events.AudioSessions;
  using QuaraTix.Services.Interfaces;
  using Timer = System.Timers.Timer;

  /// <summary>
  /// Implementation for <see cref="IRoutingWatcher"/>
  /// </summary>
  public class RoutingWatcher : IRoutingWatcher, IDisposable
  {
    private readonly Timer _timer = new();
    private readonly object _lock = new();
    private readonly IAudioSessionService _audioSessionService;
    private readonly int _processId;
    private readonly string _sourceDeviceId;
    private readonly string _targetDeviceId;
    private bool _sessionClosed;
    private bool _sessionOpened;
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of <see cref="RoutingWatcher"/>
    /// </summary>
    /// <param name="audioSessionService">Audio sessions service</param>
    /// <param name="processId">Process id</param>
    /// <param name="sourceDeviceId">Device on which process is currently playing</param>
    /// <param name="targetDeviceId">Expected device on which process will play</param>
    /// <param name="watchDuration">Watching duration time after which this watcher is disposed
    /// and no further event will be raised</param>
    /// <exception cref="ArgumentException">Throws when source or target devices id are badly formatted</exception>
    public RoutingWatcher(IAudioSessionService audioSessionService, int processId, string sourceDeviceId, string targetDeviceId, TimeSpan watchDuration)
    {
      _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
      // Null, empty and whitespace ids are all rejected with ArgumentNullException.
      _sourceDeviceId = !string.IsNullOrWhiteSpace(sourceDeviceId) ? sourceDeviceId : throw new ArgumentNullException(nameof(sourceDeviceId));
      _targetDeviceId = !string.IsNullOrWhiteSpace(targetDeviceId) ? targetDeviceId : throw new ArgumentNullException(nameof(targetDeviceId));
      _processId = processId;

      _audioSessionService.SessionOpened += OnSessionOpened;
      _audioSessionService.SessionClosed += OnSessionClosed;

      // The timer fires once after watchDuration; AutoReset is turned off so the check
      // runs a single time when the watch duration ends.
      _timer.AutoReset = false;
      _timer.Interval = watchDuration.TotalMilliseconds;
      _timer.Elapsed += OnTimerEnded;
      _timer.Start();
    }

    /// <summary>
    /// <see cref="IRoutingWatcher.AudioSessionRouted"/>
    /// </summary>
    public event EventHandler<AudioSessionRoutedEventArgs> AudioSessionRouted;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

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
        // Fires with the failure flag when either the close on the source device or the open on
        // the target device has not been seen.
        if (!_sessionClosed || !_sessionOpened)
        {
          AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, true));
        }
      }
    }

    private void OnSessionOpened(object sender, AudioSessionEventArgs e)
    {
      lock (_lock)
      {
        // Only an open for this process on the target device counts.
        if (e.AudioSession.ProcessId != _processId
            || e.DeviceId != _targetDeviceId)
          return;

        _sessionOpened = true;

        // Success is reported once both events have arrived, whichever came first. The lock keeps
        // the two flags consistent across threads.
        if (_sessionClosed)
        {
          AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, false));
        }
      }
    }

    private void OnSessionClosed(object sender, AudioSessionEventArgs e)
    {
      lock (_lock)
      {
        if (e.AudioSession.ProcessId != _processId
            || e.DeviceId != _sourceDeviceId)
          return;

        _sessionClosed = true;

        if (_sessionOpened)
        {
          AudioSessionRouted?.Invoke(this, new AudioSessionRoutedEventArgs(_processId, _sourceDeviceId, _targetDeviceId, false));
        }
      }
    }
  }
}
