/*
 * Declares event tracking for an AnalyticsEvent, offered both as a plain call and as an awaitable
 * Task.
 */
using QuaraTix.Models.Analytics;
using System.Threading.Tasks;

namespace QuaraTix.Services.Analytics;

public interface IAnalyticsService
{
    void Track(AnalyticsEvent analyticsEvent);

    Task TrackAsync(AnalyticsEvent analyticsEvent);
}
