namespace QuaraTix.Models.SubAppActions.Action;

using EventsActions;

public record ClassicMasterVolume<T> : GenericAction<T>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    public IEnumerable<string>? AdditionalTags { get; init; }

    /// <summary>
    /// Matched by info type alone; unlike ClassicVolume, no device role is compared.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ClassicMasterVolume;
}
