/*
 * Declares tracking of an AnalyticsEvent, both as a blocking call and as an awaitable Task.
 */
using QuaraTix.Models.Analytics;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface IAnalyticsService
    {
        void Track(AnalyticsEvent analyticsEvent);
        Task TrackAsync(AnalyticsEvent analyticsEvent);
    }
}
