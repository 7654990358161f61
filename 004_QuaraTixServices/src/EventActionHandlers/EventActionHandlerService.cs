/*
 * Routes two kinds of input to audio control handlers: keyboard shortcut events become volume,
 * mute or device-switch calls, and web socket action-data changes are pushed back into the
 * matching notified action. Register subscribes to both sources and Unregister removes them again,
 * with a shared _registered flag so repeated calls do nothing. Shortcut events pass through a
 * single switch that picks the handler method, the stream target (Monitoring or Streaming) and the
 * device role. Web socket events are filtered by sub-application name, resolved to an action by
 * name, and converted according to the action's type before being applied.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Services.ActionNotification;
using QuaraTix.Services.Constants;
using QuaraTix.Services.EventActionHandlers.DeviceChange;
using QuaraTix.Services.EventActionHandlers.Volume;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.KeyboardShortcuts;

namespace QuaraTix.Services.EventActionHandlers;

public class EventActionHandlerService : IEventActionHandlerService
{
    /// <summary>
    /// Every up action passes this value and every down action passes its negation, so all channels
    /// and both stream targets move by the same step per shortcut press.
    /// </summary>
    private const float VolumeStep = 0.05f;
    private readonly IKeyboardShortcutEventsService _keyboardShortcutEventsService;
    private readonly IVolumeActionHandler _volumeActionHandler;
    private readonly IDeviceChangeActionHandler _deviceChangeActionHandler;
    private readonly IActionNotificationService _actionNotificationService;
    private readonly ILogger _logger;
    private readonly IGGWebSocketService _ggWebSocketService;
    /// <summary>
    /// Tracks whether the shortcut and web socket subscriptions are active; Register and Unregister
    /// read and flip it so neither subscribes nor unsubscribes twice.
    /// </summary>
    private bool _registered;

    /// <summary>
    /// Each dependency is checked here and an ArgumentNullException is thrown at construction, so
    /// the other members can use the fields without null checks.
    /// </summary>
    public EventActionHandlerService(IKeyboardShortcutEventsService keyboardShortcutEventsService, IVolumeActionHandler volumeActionHandler, IDeviceChangeActionHandler deviceChangeActionHandler, IActionNotificationService actionNotificationService, ILogger logger, IGGWebSocketService ggWebSocketService)
    {
        _keyboardShortcutEventsService = keyboardShortcutEventsService ?? throw new System.ArgumentNullException(nameof(keyboardShortcutEventsService));
        _volumeActionHandler = volumeActionHandler ?? throw new System.ArgumentNullException(nameof(volumeActionHandler));
        _deviceChangeActionHandler = deviceChangeActionHandler ?? throw new System.ArgumentNullException(nameof(deviceChangeActionHandler));
        _actionNotificationService = actionNotificationService ?? throw new System.ArgumentNullException(nameof(actionNotificationService));
        _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        _ggWebSocketService = ggWebSocketService ?? throw new System.ArgumentNullException(nameof(ggWebSocketService));
    }

    /// <summary>
    /// Does nothing if already registered, which keeps the shortcut handler from being attached
    /// twice and firing each action twice per key press.
    /// </summary>
    public void Register()
    {
        if (!_registered)
        {
            // The shortcut service is registered before the handler is attached, and Unregister
            // reverses both steps.
            _keyboardShortcutEventsService.Register();
            _keyboardShortcutEventsService.ShortcutTriggered += KeyboardShortcutEventHandler;
            // The handler is bound to one event name and to ActionValueChangedEventArgs;
            // Unregister removes it by that same event name.
            _ggWebSocketService.RegisterEvent<ActionValueChangedEventArgs>(WebSocketEvents.SonarEventActionDataChanged, OnGgWebSocketActionDataChangedEventHandler);
            // Set only after all three subscriptions have been made, so a later Unregister undoes
            // each of them.
            _registered = true;
        }
    }

    /// <summary>
    /// Does nothing unless Register ran first, so calling it on a fresh or already unregistered
    /// instance is harmless.
    /// </summary>
    public void Unregister()
    {
        if (_registered)
        {
            _keyboardShortcutEventsService.Unregister();
            _keyboardShortcutEventsService.ShortcutTriggered -= KeyboardShortcutEventHandler;
            // Removal is keyed only by the event name, matching how the event was registered.
            _ggWebSocketService.UnregisterEvent(WebSocketEvents.SonarEventActionDataChanged);
            // Resetting the flag allows Register to subscribe again later.
            _registered = false;
        }
    }

    /// <summary>
    /// Maps each shortcut action to exactly one handler call; an action not listed matches no case
    /// and is ignored, since the switch has no default branch.
    /// </summary>
    private void KeyboardShortcutEventHandler(object sender, ActionEventArgs e)
    {
        // A null event argument is dropped before the switch reads ActionToTrigger.
        if (e is null)
        {
            return;
        }

        // Each channel follows one pattern: plain volume and mute go to the classic methods,
        // Monitor and Stream variants go to the stream methods with the matching
        // StreamRedirectionId, and Previous/Next go to the device change handler.
        switch (e.ActionToTrigger)
        {
            // Master actions take no device role: the classic ones adjust the overall volume, and
            // the Monitor and Stream ones act on the whole redirection target.
            case EventAction.MasterVolumeUp:
                // For example, one MasterVolumeUp press passes +0.05 and one MasterVolumeDown
                // press passes -0.05.
                _volumeActionHandler.SetClassicMasterVolume(e.Source, VolumeStep);
                break;
            case EventAction.MasterVolumeDown:
                _volumeActionHandler.SetClassicMasterVolume(e.Source, -VolumeStep);
                break;
            case EventAction.MasterVolumeMute:
                // Mute actions pass no value; deciding the new mute state is left to the volume
                // handler.
                _volumeActionHandler.SetClassicMasterMute(e.Source);
                break;
            case EventAction.MasterMonitorVolumeUp:
                // Monitor and Stream actions use AdjustStreamMasterVolume, while the classic
                // master actions use SetClassicMasterVolume; both receive the same signed step.
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Monitoring, VolumeStep);
                break;
            case EventAction.MasterMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Monitoring, -VolumeStep);
                break;
            case EventAction.MasterMonitorVolumeMute:
                _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Monitoring);
                break;
            case EventAction.MasterStreamVolumeUp:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Streaming, VolumeStep);
                break;
            case EventAction.MasterStreamVolumeDown:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Streaming, -VolumeStep);
                break;
            case EventAction.MasterStreamVolumeMute:
                _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Streaming);
                break;
            // From here on each channel is passed as a DeviceRole; the classic calls take the
            // source, the role and the step, in that order.
            case EventAction.GameVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Game, VolumeStep);
                break;
            case EventAction.GameVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Game, -VolumeStep);
                break;
            case EventAction.GameVolumeMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Game);
                break;
            case EventAction.GameMonitorVolumeUp:
                // Stream calls put the redirection target before the role, for example (source,
                // Monitoring, Game, +0.05) for GameMonitorVolumeUp.
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Game, VolumeStep);
                break;
            case EventAction.GameMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Game, -VolumeStep);
                break;
            case EventAction.GameMonitorVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Game);
                break;
            case EventAction.GameStreamVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Game, VolumeStep);
                break;
            case EventAction.GameStreamVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Game, -VolumeStep);
                break;
            case EventAction.GameStreamVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Streaming, DeviceRole.Game);
                break;
            case EventAction.GamePreviousDevice:
                // The device change handler takes the role first and the source second, which is
                // the reverse of the volume handler's argument order.
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Game, e.Source);
                break;
            case EventAction.GameNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.Game, e.Source);
                break;
            // Chat actions are routed to DeviceRole.ChatRender, so they act on the chat output
            // side.
            case EventAction.ChatVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatRender, VolumeStep);
                break;
            case EventAction.ChatVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatRender, -VolumeStep);
                break;
            case EventAction.ChatVolumeMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.ChatRender);
                break;
            case EventAction.ChatMonitorVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatRender, VolumeStep);
                break;
            case EventAction.ChatMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatRender, -VolumeStep);
                break;
            case EventAction.ChatMonitorVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatRender);
                break;
            case EventAction.ChatStreamVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatRender, VolumeStep);
                break;
            case EventAction.ChatStreamVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatRender, -VolumeStep);
                break;
            case EventAction.ChatStreamVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatRender);
                break;
            case EventAction.ChatPreviousDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.ChatRender, e.Source);
                break;
            case EventAction.ChatNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatRender, e.Source);
                break;
            case EventAction.MediaVolumeUp:
                // Media actions use DeviceRole.Media with the same three-part layout of classic,
                // Monitor and Stream cases followed by device switching.
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Media, VolumeStep);
                break;
            case EventAction.MediaVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Media, -VolumeStep);
                break;
            case EventAction.MediaVolumeMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Media);
                break;
            case EventAction.MediaMonitorVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Media, VolumeStep);
                break;
            case EventAction.MediaMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Media, -VolumeStep);
                break;
            case EventAction.MediaMonitorVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Media);
                break;
            case EventAction.MediaStreamVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Media, VolumeStep);
                break;
            case EventAction.MediaStreamVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Media, -VolumeStep);
                break;
            case EventAction.MediaStreamVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Streaming, DeviceRole.Media);
                break;
            case EventAction.MediaPreviousDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Media, e.Source);
                break;
            case EventAction.MediaNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.Media, e.Source);
                break;
            case EventAction.AuxVolumeUp:
                // Aux actions follow the same layout with DeviceRole.Aux.
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Aux, VolumeStep);
                break;
            case EventAction.AuxVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Aux, -VolumeStep);
                break;
            case EventAction.AuxVolumeMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Aux);
                break;
            case EventAction.AuxMonitorVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Aux, VolumeStep);
                break;
            case EventAction.AuxMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Aux, -VolumeStep);
                break;
            case EventAction.AuxMonitorVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitoring, DeviceRole.Aux);
                break;
            case EventAction.AuxStreamVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Aux, VolumeStep);
                break;
            case EventAction.AuxStreamVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.Aux, -VolumeStep);
                break;
            case EventAction.AuxStreamVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Streaming, DeviceRole.Aux);
                break;
            case EventAction.AuxPreviousDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Aux, e.Source);
                break;
            case EventAction.AuxNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.Aux, e.Source);
                break;
            // Mic actions are routed to DeviceRole.ChatCapture, the capture counterpart of the
            // ChatRender role used by the Chat actions.
            case EventAction.MicVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatCapture, VolumeStep);
                break;
            case EventAction.MicVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatCapture, -VolumeStep);
                break;
            case EventAction.MicVolumeMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.ChatCapture);
                break;
            case EventAction.MicMonitorVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatCapture, VolumeStep);
                break;
            case EventAction.MicMonitorVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatCapture, -VolumeStep);
                break;
            case EventAction.MicMonitorVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitoring, DeviceRole.ChatCapture);
                break;
            case EventAction.MicStreamVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatCapture, VolumeStep);
                break;
            case EventAction.MicStreamVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatCapture, -VolumeStep);
                break;
            case EventAction.MicStreamVolumeMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Streaming, DeviceRole.ChatCapture);
                break;
            case EventAction.MicPreviousDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.ChatCapture, e.Source);
                break;
            case EventAction.MicNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatCapture, e.Source);
                break;
        }
    }

    /// <summary>
    /// Applies a value change reported over the web socket to the matching action, so its state
    /// follows changes made outside the keyboard shortcuts.
    /// </summary>
    private void OnGgWebSocketActionDataChangedEventHandler(ActionValueChangedEventArgs actionValueChangedData)
    {
        // Events for other sub-applications share this event name and are ignored here, as is a
        // null payload.
        if (actionValueChangedData is null || actionValueChangedData.SubAppName != SubApplication.AppName)
        {
            return;
        }

        // The action name from the payload is the lookup key; a null result means no action with
        // that name is known to the notification service.
        var action = _actionNotificationService.GetAction(actionValueChangedData.ActionName);
        if (action is null)
        {
            // Unknown names are logged at information level and otherwise skipped, so the event
            // does not stop later ones from being handled.
            _logger.Information("unknown sonar action from EVENT_SUB_APP_ACTIONS_DATA_CHANGED event");
            return;
        }

        // Action types other than the three listed match no case and are left unchanged.
        switch (action.Type)
        {
            // A Toggle action is expected to implement IAction<bool>, and its payload Value must
            // be a boxed bool because it is unboxed with a direct cast.
            case ActionType.Toggle:
                (action as IAction<bool>).SetActionValueFromSystem((bool)actionValueChangedData.Value);
                break;
            // A FiniteRange payload is first scaled by GetVolumeValue, so a reported 40 is applied
            // as 0.4.
            case ActionType.FiniteRange:
                (action as IAction<float>).SetActionValueFromSystem(GetVolumeValue(actionValueChangedData.Value));
                break;
            // For a Trigger action the payload value is not read; a new object is passed only so
            // the action's value-setting path runs.
            case ActionType.Trigger:
                (action as IAction<object>).SetActionValueFromSystem(new object());
                break;
        }
    }

    /// <summary>
    /// Converts a range payload to a float fraction: the value's string form is parsed with
    /// float.TryParse and then divided by 100.
    /// </summary>
    private float GetVolumeValue(object actionValue)
    {
        // Parsing goes through ToString, so a boxed number and a numeric string are both accepted;
        // float.TryParse without a culture argument follows the current culture's number format.
        if (!float.TryParse(actionValue.ToString(), out var result))
        {
            // An unparseable value is logged, and 0 is returned so the action is still updated
            // instead of the event failing.
            _logger.Error($"Unexpected value for action changed event data: {actionValue}");
            return 0F;
        }

        // The division turns a 0–100 percentage into a fraction, for example 65 becomes 0.65 and
        // 12.5 becomes 0.125.
        return result / 100F;
    }
}
