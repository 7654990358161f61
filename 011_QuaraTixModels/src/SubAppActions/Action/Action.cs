using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions.ActionInfo;

namespace QuaraTix.Models.SubAppActions.Action;

/// <summary>
/// Common members of every action, usable without knowing the value type T.
/// </summary>
public interface IActionBase
{
    /// Unique id of the action
    Guid Id { get; init; }

    /// Name of the action type
    string Name { get; init; }

    /// Type of the action
    ActionType Type { get; init; }

    /// Tags rekated to this action
    IEnumerable<string> Tags { get; init; }

    /// Event action for this action
    EventAction EventAction { get; init; }

    /// Check if this action matches the specified info predicate
    bool IsAction(IActionInfo predicate);

    /// Generic type accessor for the action's value
    object GetValue();
}

/// <summary>
/// Typed action whose value is pushed in from outside.
/// </summary>
public interface IAction<T> : IActionBase
{
    /// Set the value of the action when the action's value is changed by the system (not by the action itself)
    System.Action<T> SetActionValueFromSystem { get; init; }
}
