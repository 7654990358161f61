/*
 * Builds an analytics client from a write key, API host, anonymous id and session id.
 */
namespace GG.Services.Analytics;

public interface ISegmentAnalyticsClientFactory
{
    ISegmentAnalyticsClient Create(string writeKey, string apiHost, string anonymousId, string sessionId);
}
