/*
 * Base class for action suppliers. Each subclass returns its actions from GetActions and calls
 * SendActionValueChangedEvent to report a changed value over the GG web socket, tagged with the
 * sub-app name.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket;

namespace QuaraTix.Services.ActionNotification.ActionProvider
{
    public abstract class ActionProvider : IActionProvider
    {
        private readonly IGGWebSocketService _ggWebSocketService;

        protected ActionProvider(IGGWebSocketService ggWebSocketService)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
        }

        public abstract List<IActionBase> GetActions();

        protected void SendActionValueChangedEvent(IActionBase action, object actionValue)
        {
            // Sends the action's id and name so the receiver can tell which action changed.
            // actionValue is passed through as is, including the null sent by
            // ChatmixActionProvider.
            var actionValueEvent = new ActionValueChangedEventArgs(
                Models.Constants.SubApplication.AppName,
                action.Id,
                action.Name,
                actionValue);

            _ggWebSocketService.SendEvent(WebSocketEvents.SonarEventActionDataChanged, actionValueEvent);
        }
    }
}
