using QuaraTix.Models.Events.SubApps;
using System;

namespace QuaraTix.Services.SubApps;

/// <summary>
/// A service for SubApps events.
/// </summary>
public interface ISubAppsEventsService
{
    /// <summary>
    /// An event with SubAppsEventArgs.
    /// </summary>
    event EventHandler<SubAppsEventArgs> SubAppReady;
}
