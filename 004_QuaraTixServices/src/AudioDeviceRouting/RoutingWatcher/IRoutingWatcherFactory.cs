namespace QuaraTix.Services.AudioDeviceRouting.RoutingWatcher
{
  using System;

  /// <summary>
  /// Provide features to build watcher for process routing events
  /// </summary>
  public interface IRoutingWatcherFactory
  {
    /// <summary>
    /// Builds <see cref="IRoutingWatcher"/>
    /// <para>
    /// The event is raised when the process routing has failed after a specified duration time
    /// </para>
    /// </summary>
    /// <param name="processId">The process id to trigger the event for</param>
    /// <param name="sourceDeviceId">The device on which the process currently plays</param>
    /// <param name="targetDeviceId">The target device on which the process should play</param>
    /// <param name="watchDuration">The watching duration passed without catching routing</param>
    /// <returns>A process routing failure watcher</returns>
    IRoutingWatcher CreateWatcher(int processId, string sourceDeviceId, string targetDeviceId, TimeSpan watchDuration);
  }
}
