/*
 * Creates a watcher for one process id, a source and a target device id, bounded by watchDuration.
 */
using System;

namespace QuaraTix.Services.AudioDeviceRouting.Watchers;

public interface IRoutingWatcherFactory
{
    IRoutingWatcher CreateWatcher(int processId, string sourceDeviceId, string targetDeviceId, TimeSpan watchDuration);
}
