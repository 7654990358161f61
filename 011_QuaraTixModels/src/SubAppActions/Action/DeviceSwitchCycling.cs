namespace QuaraTix.Models.SubAppActions.Action;

using AudioSettings;
using EventsActions;

public record DeviceSwitchCycling : GenericAction<object?>
{
    public DeviceRole DeviceRole { get; init; } = DeviceRole.Undefined;

    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };
    /// <summary>
    /// Role must match as well as type; the default Undefined role matches only Undefined-role
    /// info.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.DeviceSwitchCycling vol && vol.Role == DeviceRole;

    private static object? GetDeviceCyclingActionValue() => string.Empty as object;
}
