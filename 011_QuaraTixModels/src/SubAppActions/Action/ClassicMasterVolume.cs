/*
 * Builds a master-volume action of caller-chosen type whose tag list puts the two base tags first
 * and then the caller's tags. It is matched only by ClassicMasterVolume info, with no role check.
 */
namespace QuaraTix.Models.SubAppActions.Action;

using EventsActions;

public record ClassicMasterVolume<T> : GenericAction<T>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    public IEnumerable<string>? AdditionalTags { get; init; }

    public ClassicMasterVolume(Guid id, string name, ActionType type, EventAction eventAction, IEnumerable<string> additionalTags,
        Func<T> getActionValue, Action<T> setActionValueFromSystem)
        : base(id, name, type, eventAction, _baseTags.Concat(additionalTags), getActionValue, setActionValueFromSystem)
    {
        AdditionalTags = additionalTags;
    }

    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ClassicMasterVolume;
}
