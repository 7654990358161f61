namespace QuaraTix.Models.SubAppActions.Action;

using EventsActions;

public record ChatMix : GenericAction<object?>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    public IEnumerable<string>? AdditionalTags { get; init; }

    /// <summary>
    /// A chat mix step reports Toggle, the type that ChatmixActionProvider looks its actions up by.
    /// </summary>
    public ChatMix(Guid id, string name, EventAction eventAction, IEnumerable<string> additionalTags,
        Func<object?> getActionValue, Action<object?> setActionValueFromSystem)
        : base(id, name, ActionType.Toggle, eventAction, _baseTags.Concat(additionalTags), getActionValue, setActionValueFromSystem)
    {
        AdditionalTags = additionalTags;
    }

    /// <summary>
    /// Matches by info type alone; no role or other field is compared.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ChatMixBalance;
}
