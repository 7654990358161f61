namespace QuaraTix.Models.SubAppActions.Action;

using AudioSettings;
using EventsActions;

public record DeviceSwitchCycling : GenericAction<object?>
{
    public DeviceRole DeviceRole { get; init; } = DeviceRole.None;

    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    /// <summary>
    /// A switch holds no value: it reports Trigger and the getter gives an empty string.
    /// </summary>
    public DeviceSwitchCycling(Guid id, string name, DeviceRole deviceRole, EventAction eventAction, Action<object?> setActionValueFromSystem)
        : base(id, name, ActionType.Trigger, eventAction, _baseTags, GetDeviceCyclingActionValue, setActionValueFromSystem)
    {
        DeviceRole = deviceRole;
    }

    /// <summary>
    /// Role must match as well as type; the default None role matches only None-role info.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.DeviceSwitchCycling vol && vol.Role == DeviceRole;

    private static object? GetDeviceCyclingActionValue() => string.Empty as object;
}
