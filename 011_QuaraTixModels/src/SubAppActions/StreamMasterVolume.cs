/*
 * Wraps a generic action with the stream redirection it controls, so lookups match it only for
 * that redirection. All other constructor arguments pass straight to the base action.
 */
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Models.SubAppActions;

public class StreamMasterVolume<T> : Action.GenericAction<T>
{
    public StreamMasterVolume(string name, ActionType type, ModeId supportedMode, StreamRedirectionId redirectionId, EventsActions.EventAction eventAction, System.Action<T> setActionValue, System.Func<T> getActionValue, System.Action<T> actionHandler) : base(name, type, supportedMode, eventAction, setActionValue, getActionValue, actionHandler)

    {
        RedirectionId = redirectionId;
    }

    public StreamRedirectionId RedirectionId { get; set; }

    public override bool IsAction(ActionInfo.IActionInfo predicate)
    {
        // Matches only an ActionInfo.StreamMasterVolume whose Id equals RedirectionId; any other
        // info type returns false.
        return predicate is ActionInfo.StreamMasterVolume streamMasterVolume && streamMasterVolume.Id == RedirectionId;
    }
}
