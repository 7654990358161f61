namespace QuaraTix.Services.AudioDeviceRouting.RoutingWatcher
{
  using System;
  using QuaraTix.Services.Interfaces;

  /// <summary>
  /// Implementation for <see cref="IRoutingWatcherFactory"/>
  /// </summary>
  public class RoutingWatcherFactory : IRoutingWatcherFactory
  {
    private readonly IAudioSessionService _audioSessionService;

    /// <summary>
    /// Initializes a new instance of <see cref="RoutingWatcherFactory"/>
    /// </summary>
    /// <param name="audioSessionService">Audio sessions service</param>
    public RoutingWatcherFactory(IAudioSessionService audioSessionService)
    {
      _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
    }

    /// <summary>
    /// <see cref="IRoutingWatcherFactory.CreateWatcher(int, string, string, TimeSpan)"/>
    /// </summary>
    public IRoutingWatcher CreateWatcher(int processId, string sourceDeviceId, string targetDeviceId, TimeSpan watchDuration)
    {
      // Each watcher subscribes to the shared session service, and the caller must dispose it to
      // unsubscribe and stop its timer.
      return new RoutingWatcher(_audioSessionService, processId, sourceDeviceId, targetDeviceId, watchDuration);
    }
  }
}
