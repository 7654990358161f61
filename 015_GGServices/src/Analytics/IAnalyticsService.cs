/*
 * Analytics contract: track an event in two ways, and shut down.
 */
using GG.Models.AnalyticsEvents;

namespace GG.Services.Analytics;

public interface IAnalyticsService
{
    void Track(AnalyticsEvent analyticsEvent);
    void TrackWithoutGG(AnalyticsEvent analyticsEvent);
    void Shutdown();
}
