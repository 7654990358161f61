/*
 * Tracks a named event with optional string properties, and flushes pending events.
 */
namespace GG.Services.Analytics;

public interface ISegmentAnalyticsClient
{
    void Track(string eventName, IDictionary<string, string>? properties = null);
    void Flush();
}
