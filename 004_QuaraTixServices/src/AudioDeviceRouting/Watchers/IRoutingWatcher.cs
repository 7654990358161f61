/*
 * Declares a watcher that raises AudioSessionRouted with the routed session's details.
 */
using QuaraTix.Models.Events.AudioSessions;
using System;

namespace QuaraTix.Services.AudioDeviceRouting.Watchers;

public interface IRoutingWatcher
{
    event EventHandler<AudioSessionRoutedEventArgs> AudioSessionRouted;
}
