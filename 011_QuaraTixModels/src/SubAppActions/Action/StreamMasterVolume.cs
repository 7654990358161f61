/*
 * Wraps a getter and setter as a master volume action tied to one stream redirection, with a fixed
 * tag list. It matches only the info record of the same name that carries the same redirection id.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions.ActionInfo;

namespace QuaraTix.Models.SubAppActions.Action;



public record StreamMasterVolume<T>(
    Guid Id,
    string Name,
    ActionType Type,
    StreamRedirectionId RedirectionId,EventsActions.EventAction EventAction,
    Func<T> GetActionValue, Action<T> SetActionValueFromSystem
) : GenericAction<T>(
    Id,
    Name,
    Type,EventAction,
    _tags,
    GetActionValue,
    SetActionValueFromSystem
)
{
    public StreamRedirectionId RedirectionId { get; init; } = RedirectionId;

    /// <summary>
    /// This field is static, so it is initialized before any instance exists and can be passed to
    /// the base constructor. Every instance shares these two tags.
    /// </summary>
    private static readonly IEnumerable<string> _tags =
    [
        "sonar-streamer",
        "streamer-mic"
    ];

    public override bool IsAction(IActionInfo predicate)
    {
        // Any other info type, or null, yields false.
        return predicate is Models.SubAppActions.ActionInfo.StreamMasterVolume other && other.Id == RedirectionId;
    }
}
