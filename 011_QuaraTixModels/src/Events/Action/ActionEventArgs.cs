/*
 * Event data naming where an action came from and the optional action to trigger; only this
 * assembly can replace ActionToTrigger.
 */
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Events.Action;

public class ActionEventArgs : EventArgs
{
    public ActionSource Source { get; private set; }

    public EventAction? ActionToTrigger { get; internal set; }

    public ActionEventArgs(ActionSource source, EventAction? actionToTrigger)
    {
        Source = source;
        ActionToTrigger = actionToTrigger;
    }
}
