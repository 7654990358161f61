namespace QuaraTix.Models.SubAppActions.Action;

using EventsActions;

public record ChatMix : GenericAction<object?>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    public IEnumerable<string>? AdditionalTags { get; init; }

    /// <summary>
    /// Matches by info type alone; no role or other field is compared.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ChatMixBalance;
}
