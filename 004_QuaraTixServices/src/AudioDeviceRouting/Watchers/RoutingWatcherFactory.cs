/*
 * Creates RoutingWatcher instances that share the injected session service; each watcher
 * subscribes and starts its timer as soon as it is built.
 */
using QuaraTix.Services.AudioSessions;

namespace QuaraTix.Services.AudioDeviceRouting.Watchers;

public class RoutingWatcherFactory : IRoutingWatcherFactory
{
    private readonly IAudioSessionService _audioSessionService;
    public RoutingWatcherFactory(IAudioSessionService audioSessionService)
    {
        _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
    }

    public IRoutingWatcher CreateWatcher(int processId, string sourceDeviceId, string targetDeviceId, TimeSpan watchDuration)
    {
        return new RoutingWatcher(_audioSessionService, processId, sourceDeviceId, targetDeviceId, watchDuration);
    }
}
