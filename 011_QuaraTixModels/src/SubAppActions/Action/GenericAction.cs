using System;
using System.Collections.Generic;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions.ActionInfo;

namespace QuaraTix.Models.SubAppActions.Action;

/// <summary>
///     Represents a generalized interface for an action that can retrieve and set values.
/// </summary>
/// <typeparam name="T">The type of the value being retrieved or set.</typeparam>
public record GenericAction<T>(
    Guid Id,
    string Name,
    ActionType Type,
    EventAction EventAction,
    IEnumerable<string> Tags,

    Func<T> GetActionValue,
    Action<T> SetActionValueFromSystem
) : IAction<T>
{
    public Guid Id { get; init; } = Id;
    public string Name { get; init; } = Name;

    public ActionType Type { get; init; } = Type;

    public EventAction EventAction { get; init; } = EventAction;

    /// <summary>
    /// Delegates take part in record equality, so two actions with the same data but different
    /// getters are not equal.
    /// </summary>
    public Func<T> GetActionValue { get; init; } = GetActionValue;

    public Action<T> SetActionValueFromSystem { get; init; } = SetActionValueFromSystem;

    /// <summary>
    /// Fails construction on null tags, so later readers of Tags never see null.
    /// </summary>
    public IEnumerable<string> Tags { get; init; } = Tags ?? throw new ArgumentNullException(nameof(Tags));

    /// <inheritdoc />
    public virtual object GetValue()
    {
        // Boxes the getter's result when T is a value type.
        return GetActionValue();
    }

    /// <inheritdoc />
    public virtual bool IsAction(IActionInfo predicate)
    {
        // The base record matches no action info, so lookup only finds derived records that
        // override this.
        return false;
    }
}
