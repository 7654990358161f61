/*
 * Analytics event recording that one named sub app shut down, compared by value.
 */
namespace GG.Models.AnalyticsEvents;

public class SubAppShutdownEvent : AnalyticsEvent
{
    public SubAppShutdownEvent(string subApp) : base("Sub App Shutdown")
    {
        Properties["sub_app"] = subApp;
    }

    /// <summary>
    /// Equal when the counts match and Except finds no pair here that the other lacks, so the order
    /// of the pairs does not matter.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is SubAppShutdownEvent other &&
               Event == other.Event &&
               Properties.Count == other.Properties.Count &&
               !Properties.Except(other.Properties).Any();
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Event, Properties.Count);
    }
}
