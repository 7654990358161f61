/*
 * Wraps a getter and setter as a volume action for one device role on one stream redirection. It
 * carries the same fixed tags as the stream master volume action. It matches only a stream volume
 * info record whose role and redirection id both equal this action's values.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions.ActionInfo;

namespace QuaraTix.Models.SubAppActions.Action;

public record StreamVolume<T>(
    Guid Id,
    string Name,
    ActionType Type,
    DeviceRole DeviceRole,
    StreamRedirectionId RedirectionId, EventsActions.EventAction EventAction,
    Func<T> GetActionValue, Action<T> SetActionValueFromSystem
) : GenericAction<T>(
    Id,
    Name,
    Type, EventAction,
    _tags,
    GetActionValue, SetActionValueFromSystem
)
{
    public DeviceRole DeviceRole { get; init; } = DeviceRole;
    public StreamRedirectionId RedirectionId { get; init; } = RedirectionId;

    /// <summary>
    /// This field is static, so it is ready before the base constructor receives it.
    /// </summary>
    private static readonly IEnumerable<string> _tags =
    [
        "sonar-streamer",
        "streamer-mic"
    ];

    public override bool IsAction(IActionInfo predicate)
    {
        // A null predicate does not match the type pattern, so it falls to the discard arm and
        // yields false, as does any other info type.
        return predicate switch
        {
            Models.SubAppActions.ActionInfo.StreamVolume other => other.Role == DeviceRole && other.Id == RedirectionId,
            _ => false
        };
    }
}
