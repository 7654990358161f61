/*
 * Event data for a changed action value; null name or value arguments are stored as empty strings
 * instead.
 */
namespace QuaraTix.Models.Events.Action;

public class ActionValueChangedEventArgs(string subAppName, Guid id, string actionName, object value) : EventArgs
{
    public string SubAppName { get; set; } = subAppName ?? string.Empty;

    public Guid Id { get; set; } = id;

    public string ActionName { get; set; } = actionName ?? string.Empty;

    public object Value { get; set; } = value ?? string.Empty;
}
