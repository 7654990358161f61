/*
 * Builds a per-device volume action. Its tags are the two base tags followed by the caller's tags.
 * It is matched by ClassicVolume info only when the info's role equals this instance's DeviceRole.
 */
namespace QuaraTix.Models.SubAppActions.Action;

using AudioSettings;
using EventsActions;

public record ClassicVolume<T> : GenericAction<T>
{
    private static readonly IEnumerable<string> _baseTags = new[] { "sonar-classic", "controller" };

    /// <summary>
    /// The None default is replaced by the constructor argument, so only an object initializer can
    /// leave a different role.
    /// </summary>
    public DeviceRole DeviceRole { get; init; } = DeviceRole.None;
    public IEnumerable<string>? AdditionalTags { get; init; }

    public ClassicVolume(Guid id, string name, ActionType type, DeviceRole deviceRole, EventAction eventAction,
        IEnumerable<string> additionalTags, Func<T> getActionValue, Action<T> setActionValueFromSystem)
        : base(id, name, type, eventAction, _baseTags.Concat(additionalTags), getActionValue, setActionValueFromSystem)
    {
        DeviceRole = deviceRole;
        AdditionalTags = additionalTags;
    }

    /// <summary>
    /// Requires a matching role too, so an instance left at None matches only None-role info.
    /// </summary>
    public override bool IsAction(ActionInfo.IActionInfo predicate) => predicate is ActionInfo.ClassicVolume vol && vol.Role == DeviceRole;
}
