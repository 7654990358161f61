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

/// <summary>
/// Routes two input sources to the audio handlers: keyboard shortcuts become volume, mute and
/// device-switch calls, and action values pushed by the desktop app over the websocket are applied
/// to the matching action. Register and Unregister pair up through _registered. This class only
/// forwards, and the handlers own clamping, mute toggling and device order.
/// </summary>
public class EventActionHandlerService : IEventActionHandlerService
{
    /// <summary>
    /// A step of 0.05 on a 0..1 scale means twenty presses take a channel from silent to full.
    /// </summary>
    private const float VolumeStep = 0.05f;
    private readonly IKeyboardShortcutEventsService _keyboardShortcutEventsService;
    private readonly IVolumeActionHandler _volumeActionHandler;
    private readonly IDeviceChangeActionHandler _deviceChangeActionHandler;
    private readonly IActionNotificationService _actionNotificationService;
    private readonly ILogger _logger;
    private readonly IGGWebSocketService _ggWebSocketService;
    private bool _registered;

    /// <summary>
    /// Every dependency is required, and a null one throws at construction instead of failing on
    /// the first shortcut.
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
    /// Guarded by _registered so repeated calls never add a second ShortcutTriggered handler, which
    /// would make every key press apply twice, such as a double 0.05 step.
    /// </summary>
    public void Register()
    {
        if (!_registered)
        {
            // The shortcut service is registered before the handler is attached, and both the
            // shortcut and websocket sources are wired in one call so they are live together.
            _keyboardShortcutEventsService.Register();
            _keyboardShortcutEventsService.ShortcutTriggered += KeyboardShortcutEventHandler;
            _ggWebSocketService.RegisterEvent<ActionValueChangedEventArgs>(WebSocketEvents.SonarEventActionDataChanged, OnGgWebSocketActionDataChangedEventHandler);
            _registered = true;
        }
    }

    /// <summary>
    /// Mirrors Register and does nothing unless Register ran first, so calling it twice does not
    /// unregister the underlying services twice.
    /// </summary>
    public void Unregister()
    {
        if (_registered)
        {
            // The shortcut service is unregistered before the handler is detached, the reverse of
            // Register's order.
            _keyboardShortcutEventsService.Unregister();
            _keyboardShortcutEventsService.ShortcutTriggered -= KeyboardShortcutEventHandler;
            // The websocket event is removed by name alone, so this drops whatever handler is
            // bound to SonarEventActionDataChanged, not just this one.
            _ggWebSocketService.UnregisterEvent(WebSocketEvents.SonarEventActionDataChanged);
            _registered = false;
        }
    }

    /// <summary>
    /// Maps each shortcut action to exactly one volume, mute or device call. Up and down pass the
    /// same VolumeStep with opposite sign, and the handler owns clamping and how the step is
    /// applied. Classic mode sets values and streaming mode adjusts them per redirection, Monitor
    /// or Stream. Device switching exists only for classic mode. An action with no case, including
    /// any added to EventAction later, does nothing.
    /// </summary>
    private void KeyboardShortcutEventHandler(object sender, ActionEventArgs e)
    {
        // A null event is ignored so a misbehaving raiser cannot fault the shortcut pipeline.
        if (e is null)
        {
            return;
        }

        switch (e.ActionToTrigger)
        {
            case EventAction.ClassicMasterVolumeUp:
                _volumeActionHandler.SetClassicMasterVolume(e.Source, VolumeStep);
                break;
            case EventAction.ClassicMasterVolumeDown:
                _volumeActionHandler.SetClassicMasterVolume(e.Source, -VolumeStep);
                break;
            case EventAction.ClassicMasterMute:
                _volumeActionHandler.SetClassicMasterMute(e.Source);
                break;
            case EventAction.StreamingMonitorMasterVolumeUp:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Monitor, VolumeStep);
                break;
            case EventAction.StreamingMonitorMasterVolumeDown:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Monitor, -VolumeStep);
                break;
            case EventAction.StreamingMonitorMasterMute:
                _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Monitor);
                break;
            case EventAction.StreamingStreamMasterVolumeUp:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Stream, VolumeStep);
                break;
            case EventAction.StreamingStreamMasterVolumeDown:
                _volumeActionHandler.AdjustStreamMasterVolume(e.Source, StreamRedirectionId.Stream, -VolumeStep);
                break;
            case EventAction.StreamingStreamMasterMute:
                _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Stream);
                break;
            case EventAction.ClassicGameVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.GAME, VolumeStep);
                break;
            case EventAction.ClassicGameVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.GAME, -VolumeStep);
                break;
            case EventAction.ClassicGameMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.GAME);
                break;
            case EventAction.StreamingMonitorGameVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.GAME, VolumeStep);
                break;
            case EventAction.StreamingMonitorGameVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.GAME, -VolumeStep);
                break;
            case EventAction.StreamingMonitorGameMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitor, DeviceRole.GAME);
                break;
            case EventAction.StreamingStreamGameVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.GAME, VolumeStep);
                break;
            case EventAction.StreamingStreamGameVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.GAME, -VolumeStep);
                break;
            case EventAction.StreamingStreamGameMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Stream, DeviceRole.GAME);
                break;
            case EventAction.ClassicGamePrevDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.GAME, e.Source);
                break;
            case EventAction.ClassicGameNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.GAME, e.Source);
                break;
            case EventAction.ClassicChatVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.CHAT, VolumeStep);
                break;
            case EventAction.ClassicChatVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.CHAT, -VolumeStep);
                break;
            case EventAction.ClassicChatMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.CHAT);
                break;
            case EventAction.StreamingMonitorChatVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.CHAT, VolumeStep);
                break;
            case EventAction.StreamingMonitorChatVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.CHAT, -VolumeStep);
                break;
            case EventAction.StreamingMonitorChatMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitor, DeviceRole.CHAT);
                break;
            case EventAction.StreamingStreamChatVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.CHAT, VolumeStep);
                break;
            case EventAction.StreamingStreamChatVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.CHAT, -VolumeStep);
                break;
            case EventAction.StreamingStreamChatMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Stream, DeviceRole.CHAT);
                break;
            case EventAction.ClassicChatPrevDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.CHAT, e.Source);
                break;
            case EventAction.ClassicChatNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.CHAT, e.Source);
                break;
            case EventAction.ClassicMediaVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.MEDIA, VolumeStep);
                break;
            case EventAction.ClassicMediaVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.MEDIA, -VolumeStep);
                break;
            case EventAction.ClassicMediaMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.MEDIA);
                break;
            case EventAction.StreamingMonitorMediaVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.MEDIA, VolumeStep);
                break;
            case EventAction.StreamingMonitorMediaVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.MEDIA, -VolumeStep);
                break;
            case EventAction.StreamingMonitorMediaMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitor, DeviceRole.MEDIA);
                break;
            case EventAction.StreamingStreamMediaVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.MEDIA, VolumeStep);
                break;
            case EventAction.StreamingStreamMediaVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.MEDIA, -VolumeStep);
                break;
            case EventAction.StreamingStreamMediaMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Stream, DeviceRole.MEDIA);
                break;
            case EventAction.ClassicMediaPrevDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.MEDIA, e.Source);
                break;
            case EventAction.ClassicMediaNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.MEDIA, e.Source);
                break;
            case EventAction.ClassicAuxVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.AUX, VolumeStep);
                break;
            case EventAction.ClassicAuxVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.AUX, -VolumeStep);
                break;
            case EventAction.ClassicAuxMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.AUX);
                break;
            case EventAction.StreamingMonitorAuxVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.AUX, VolumeStep);
                break;
            case EventAction.StreamingMonitorAuxVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.AUX, -VolumeStep);
                break;
            case EventAction.StreamingMonitorAuxMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitor, DeviceRole.AUX);
                break;
            case EventAction.StreamingStreamAuxVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.AUX, VolumeStep);
                break;
            case EventAction.StreamingStreamAuxVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.AUX, -VolumeStep);
                break;
            case EventAction.StreamingStreamAuxMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Stream, DeviceRole.AUX);
                break;
            case EventAction.ClassicAuxPrevDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.AUX, e.Source);
                break;
            case EventAction.ClassicAuxNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.AUX, e.Source);
                break;
            case EventAction.ClassicMicVolumeUp:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.MIC, VolumeStep);
                break;
            case EventAction.ClassicMicVolumeDown:
                _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.MIC, -VolumeStep);
                break;
            case EventAction.ClassicMicMute:
                _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.MIC);
                break;
            case EventAction.StreamingMonitorMicVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.MIC, VolumeStep);
                break;
            case EventAction.StreamingMonitorMicVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Monitor, DeviceRole.MIC, -VolumeStep);
                break;
            case EventAction.StreamingMonitorMicMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Monitor, DeviceRole.MIC);
                break;
            case EventAction.StreamingStreamMicVolumeUp:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.MIC, VolumeStep);
                break;
            case EventAction.StreamingStreamMicVolumeDown:
                _volumeActionHandler.AdjustStreamVolume(e.Source, StreamRedirectionId.Stream, DeviceRole.MIC, -VolumeStep);
                break;
            case EventAction.StreamingStreamMicMute:
                _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Stream, DeviceRole.MIC);
                break;
            case EventAction.ClassicMicPrevDevice:
                _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.MIC, e.Source);
                break;
            case EventAction.ClassicMicNextDevice:
                _deviceChangeActionHandler.SetNextDevice(DeviceRole.MIC, e.Source);
                break;
        }
    }

    private void OnGgWebSocketActionDataChangedEventHandler(ActionValueChangedEventArgs actionValueChangedData)
    {
        // Events for other sub applications share this websocket event name, so anything not
        // addressed to this app's SubApplication.AppName is dropped here.
        if (actionValueChangedData is null || actionValueChangedData.SubAppName != SubApplication.AppName)
        {
            return;
        }

        // Action names unknown to the notification service are logged and skipped instead of
        // throwing, so a newer desktop app can send actions this build lacks.
        var action = _actionNotificationService.GetAction(actionValueChangedData.ActionName);
        if (action is null)
        {
            _logger.Information("unknown sonar action from EVENT_SUB_APP_ACTIONS_DATA_CHANGED event");
            return;
        }

        // Each action type expects its own value shape. BOOLEAN unboxes with a hard cast, so a
        // pushed value that is not a boxed bool throws InvalidCastException. A type with no case
        // here is ignored without logging.
        switch (action.Type)
        {
            case ActionType.BOOLEAN:
                (action as IAction<bool>).SetActionValueFromSystem((bool)actionValueChangedData.Value);
                break;
            case ActionType.NUMERIC:
                (action as IAction<float>).SetActionValueFromSystem(GetVolumeValue(actionValueChangedData.Value));
                break;
            // Zeroary actions carry no value; a fresh object is passed only to fire the action.
            case ActionType.ZEROARY:
                (action as IAction<object>).SetActionValueFromSystem(new object());
                break;
        }
    }

    /// <summary>
    /// Turns a pushed numeric value into a 0..1 volume by parsing its text and dividing by 100, so
    /// "75" becomes 0.75F. Text that does not parse is logged and gives 0F, which silently reads as
    /// silence rather than failing. Parsing uses the current culture, so "0,5" and "0.5" parse
    /// differently on different locales. A null value throws on ToString before the parse is
    /// reached.
    /// </summary>
    private float GetVolumeValue(object actionValue)
    {
        if (!float.TryParse(actionValue.ToString(), out var result))
        {
            _logger.Error($"Unexpected value for action changed event data: {actionValue}");
            return 0F;
        }

        // The division assumes the desktop app sends percentages. A value above 100 or below 0
        // passes through unclamped, for example 150 becomes 1.5F.
        return result / 100F;
    }
}
