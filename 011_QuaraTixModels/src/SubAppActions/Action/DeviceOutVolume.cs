/*
 * Defines a device output volume action that passes its getter, its system setter and an empty tag
 * list to GenericAction, and keeps its own Feature. IsAction matches only DeviceOut action info
 * that carries that same Feature.
 */
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;

namespace QuaraTix.Models.SubAppActions.Action;

public record DeviceOutVolume<T>(Guid Id, string Name, ActionType Type, ModeId SupportedMode, Feature Feature, EventAction EventAction,
    Action<T> SetActionValueFromClient, Func<T> GetActionValue, Action<T> SetActionValueFromSystem) : GenericAction<T>(Id, Name, Type, EventAction, _tags,
    GetActionValue, SetActionValueFromSystem)
{
    public Feature Feature { get; init; } = Feature;

    /// <summary>
    /// Static, so it is initialized before any instance's base constructor call reads it.
    /// </summary>
    private static readonly IEnumerable<string> _tags = Array.Empty<string>();

    public override bool IsAction(ActionInfo.IActionInfo predicate)
    {
        return predicate is ActionInfo.DeviceOut act && act.Feature == Feature;
    }
}
