/*
 * Exposes one event that reports a sub-app being ready, carrying SubAppsEventArgs.
 */
using QuaraTix.Models.Events.SubApps;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface ISubAppsEventsService
    {
        event EventHandler<SubAppsEventArgs> SubAppReady;
    }
}
