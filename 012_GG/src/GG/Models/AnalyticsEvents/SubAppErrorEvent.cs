/*
 * Analytics event describing a sub app failure: its name, error category, message and source, all
 * stored as string properties beside the inherited "app" entry.
 */
using GG.Models.Extensions;

namespace GG.Models.AnalyticsEvents;

public class SubAppErrorEvent : AnalyticsEvent
{
    public SubAppErrorEvent(string subAppName, SubAppErrorType errorType, string errorMessage,
        string errorSource) : base("Sub App Error")
    {
        Properties["sub_app_name"] = subAppName;
        // The enum is stored as its attribute text, so ForceKill is stored as "force_kill".
        Properties["error_type"] = errorType.StringValue();
        Properties["error_message"] = errorMessage;
        Properties["error_source"] = errorSource;
    }

    /// <summary>
    /// Same pairs in any order make two events equal, because the counts match and Except leaves
    /// nothing.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is SubAppErrorEvent other &&
               Event == other.Event &&
               Properties.Count == other.Properties.Count &&
               !Properties.Except(other.Properties).Any();
    }

    /// <summary>
    /// Only the name and count are hashed, so events that are equal always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Event, Properties.Count);
    }
}
