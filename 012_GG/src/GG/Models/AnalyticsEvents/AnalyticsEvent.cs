/*
 * Base for analytics events: a fixed event name plus string properties that start with an "app"
 * entry.
 */
namespace GG.Models.AnalyticsEvents;

public abstract class AnalyticsEvent(string evt)
{
    public string Event { get; } = evt;

    public Dictionary<string, string> Properties { get; } = new() { { "app", "ggez" } };
}
