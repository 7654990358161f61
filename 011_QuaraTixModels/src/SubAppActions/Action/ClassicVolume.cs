namespace QuaraTix.Models.SubAppActions.Action;

using AudioSettings;
using EventsActions;

public record ClassicVolume<T> : GenericAction<T>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    public DeviceRole DeviceRole { get; init; } = DeviceRole.Undefined;
    public IEnumerable<string>? AdditionalTags { get; init; }
    /// <summary>
    /// Requires a matching role too, so an instance left at Undefined matches only Undefined-role
    /// info.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ClassicVolume vol && vol.Role == DeviceRole;
}
