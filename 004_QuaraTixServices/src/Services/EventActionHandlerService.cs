/*
 * Turns two kinds of input into audio actions. Keyboard shortcut events carry an EventAction, and
 * the large switch maps each one to a volume step, a mute toggle or a device change on the volume
 * or device-change handler, for a given device role and, where needed, a Game or Chat stream. A
 * websocket "action data changed" message is deserialized and kept only if it belongs to this
 * sub-application. Its value is then written into the matching action object taken from the action
 * notification service. Register and Unregister attach and detach both input sources together, and
 * a flag makes repeated calls do nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.Socket;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Services.Constants;
using QuaraTix.Services.EventActionHandlers.DeviceChange;
using QuaraTix.Services.EventActionHandlers.Volume;
using QuaraTix.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Services
{
    public class EventActionHandlerService : IEventActionHandlerService
    {
        /// <summary>
        /// Passed as the second argument of the GGWebSocketEvent built in the constructor, together
        /// with the event name and the callback.
        /// </summary>
        private const string EventActionDataChangedId = "QuaraTix.EventActionHandlerService.ActionDataChangedEvent";
        /// <summary>
        /// Passed as is for every volume-up action and negated for every volume-down action. On the
        /// 0.00–1.00 scale that GetVolumeValue produces, one press is 0.05.
        /// </summary>
        private const float VolumeStep = 0.05f;

        private readonly IKeyboardShortcutEventsService _keyboardShortcutEventsService;
        private readonly IVolumeActionHandler _volumeActionHandler;
        private readonly IDeviceChangeActionHandler _deviceChangeActionHandler;
        private readonly IActionNotificationService _actionNotificationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds the one subscription added in the constructor. The same list instance goes to both
        /// RegisterEvents and UnregisterEvents.
        /// </summary>
        private readonly List<GGWebSocketEvent> _ggEvents = new List<GGWebSocketEvent>();
        private readonly IGGWebSocketService _ggWebSocketService;

        /// <summary>
        /// Guards Register and Unregister so that each one only acts when the state actually
        /// changes.
        /// </summary>
        private bool _registered;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException. The websocket
        /// subscription is built here, but it takes no effect until Register hands the list to the
        /// websocket service.
        /// </summary>
        public EventActionHandlerService(IKeyboardShortcutEventsService keyboardShortcutEventsService,
            IVolumeActionHandler volumeActionHandler,
            IDeviceChangeActionHandler deviceChangeActionHandler,
            IActionNotificationService actionNotificationService,
            ILogger logger,
            IGGWebSocketService ggWebSocketService)
        {
            _keyboardShortcutEventsService =
                keyboardShortcutEventsService ?? throw new ArgumentNullException(nameof(keyboardShortcutEventsService));
            _volumeActionHandler =
                volumeActionHandler ?? throw new ArgumentNullException(nameof(volumeActionHandler));
            _deviceChangeActionHandler =
                deviceChangeActionHandler ?? throw new ArgumentNullException(nameof(deviceChangeActionHandler));
            _actionNotificationService =
                actionNotificationService ?? throw new ArgumentNullException(nameof(actionNotificationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ggWebSocketService =
                ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));

            // Pairs the sonar action-data-changed event name with
            // OnGgWebSocketActionDataChangedEventHandler, so messages with that event name reach
            // the handler once it is registered.
            _ggEvents.Add(new GGWebSocketEvent(WebSocketEvents.SonarEventActionDataChanged,
                EventActionDataChangedId, OnGgWebSocketActionDataChangedEventHandler));
        }

        /// <summary>
        /// Returns early when already registered. Without this check, a second call would attach
        /// KeyboardShortcutEventHandler twice, and every shortcut would apply its action twice (two
        /// 0.05 steps, or a mute toggled back off).
        /// </summary>
        public void Register()
        {
            if (_registered) return;

            // The keyboard shortcut service is registered before this class subscribes to its
            // ShortcutTriggered event.
            _keyboardShortcutEventsService.Register();
            _keyboardShortcutEventsService.ShortcutTriggered += KeyboardShortcutEventHandler;
            _ggWebSocketService.RegisterEvents(_ggEvents);

            _registered = true;
        }

        /// <summary>
        /// Mirrors Register step for step. A call made while not registered does nothing, so
        /// unbalanced calls cannot detach a handler that was never attached.
        /// </summary>
        public void Unregister()
        {
            if (!_registered) return;

            _keyboardShortcutEventsService.Unregister();
            _keyboardShortcutEventsService.ShortcutTriggered -= KeyboardShortcutEventHandler;
            _ggWebSocketService.UnregisterEvents(_ggEvents);

            _registered = false;
        }

        /// <summary>
        /// Passes e.Source unchanged into every handler call. Null event args are ignored, and so
        /// is any EventAction that has no case in the switch.
        /// </summary>
        private void KeyboardShortcutEventHandler(object sender, ActionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Cases come in groups of three per target: volume up (+VolumeStep), volume down
            // (-VolumeStep) and toggle mute. Master targets use the dedicated master methods and
            // take no DeviceRole. The "Classic" calls address a device role as a whole, while the
            // "Stream" calls add a StreamRedirectionId of Game or Chat. Each role except master
            // also has previous/next device cases.
            switch (e.ActionToTrigger)
            {
                // MASTER

                case EventAction.VolumeUpMaster:
                    _volumeActionHandler.SetClassicMasterVolume(e.Source, VolumeStep);
                    break;
                case EventAction.VolumeDownMaster:
                    // For example, VolumeDownMaster passes -0.05 to the same method that
                    // VolumeUpMaster calls with 0.05.
                    _volumeActionHandler.SetClassicMasterVolume(e.Source, -VolumeStep);
                    break;
                case EventAction.ToggleMuteMaster:
                    _volumeActionHandler.SetClassicMasterMute(e.Source);
                    break;

                // STREAM_GAME_MASTER

                case EventAction.VolumeUpStreamGameMaster:
                    // The stream master variants take only the stream id (Game here, Chat below)
                    // and no DeviceRole.
                    _volumeActionHandler.SetStreamMasterVolume(e.Source, StreamRedirectionId.Game, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameMaster:
                    _volumeActionHandler.SetStreamMasterVolume(e.Source, StreamRedirectionId.Game, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameMaster:
                    _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Game);
                    break;

                // STREAM_CHAT_MASTER

                case EventAction.VolumeUpStreamChatMaster:
                    _volumeActionHandler.SetStreamMasterVolume(e.Source, StreamRedirectionId.Chat, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatMaster:
                    _volumeActionHandler.SetStreamMasterVolume(e.Source, StreamRedirectionId.Chat, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatMaster:
                    _volumeActionHandler.SetStreamMasterMute(e.Source, StreamRedirectionId.Chat);
                    break;

                // HEADPHONES

                case EventAction.VolumeUpHeadphones:
                    // From here on, the same pattern repeats for the Headphones, Streaming,
                    // Speakers, ChatRender and ChatCapture roles. Only the DeviceRole and
                    // StreamRedirectionId arguments change.
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Headphones, VolumeStep);
                    break;
                case EventAction.VolumeDownHeadphones:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Headphones, -VolumeStep);
                    break;
                case EventAction.ToggleMuteHeadphones:
                    _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Headphones);
                    break;

                // STREAM_GAME_HEADPHONES

                case EventAction.VolumeUpStreamGameHeadphones:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Headphones, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameHeadphones:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Headphones, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameHeadphones:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Game, DeviceRole.Headphones);
                    break;

                // STREAM_CHAT_HEADPHONES

                case EventAction.VolumeUpStreamChatHeadphones:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Headphones, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatHeadphones:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Headphones, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatHeadphones:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Chat, DeviceRole.Headphones);
                    break;

                // HEADPHONES_DEVICE
                case EventAction.HeadphonesDevicePrevious:
                    // The device-change handler takes the role first and the source second, which
                    // is the reverse of the argument order in the volume handler calls.
                    _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Headphones, e.Source);
                    break;
                case EventAction.HeadphonesDeviceNext:
                    _deviceChangeActionHandler.SetNextDevice(DeviceRole.Headphones, e.Source);
                    break;

                // STREAMING

                case EventAction.VolumeUpStreaming:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Streaming, VolumeStep);
                    break;
                case EventAction.VolumeDownStreaming:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Streaming, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreaming:
                    _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Streaming);
                    break;

                // STREAM_GAME_STREAMING

                case EventAction.VolumeUpStreamGameStreaming:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Streaming, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameStreaming:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Streaming, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameStreaming:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Game, DeviceRole.Streaming);
                    break;

                // STREAM_CHAT_STREAMING

                case EventAction.VolumeUpStreamChatStreaming:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Streaming, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatStreaming:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Streaming, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatStreaming:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Chat, DeviceRole.Streaming);
                    break;

                // STREAMING_DEVICE
                case EventAction.StreamingDevicePrevious:
                    _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Streaming, e.Source);
                    break;
                case EventAction.StreamingDeviceNext:
                    _deviceChangeActionHandler.SetNextDevice(DeviceRole.Streaming, e.Source);
                    break;

                // SPEAKERS

                case EventAction.VolumeUpSpeakers:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Speakers, VolumeStep);
                    break;
                case EventAction.VolumeDownSpeakers:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.Speakers, -VolumeStep);
                    break;
                case EventAction.ToggleMuteSpeakers:
                    _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.Speakers);
                    break;

                // STREAM_GAME_SPEAKERS

                case EventAction.VolumeUpStreamGameSpeakers:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Speakers, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameSpeakers:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.Speakers, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameSpeakers:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Game, DeviceRole.Speakers);
                    break;

                // STREAM_CHAT_SPEAKERS

                case EventAction.VolumeUpStreamChatSpeakers:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Speakers, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatSpeakers:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.Speakers, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatSpeakers:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Chat, DeviceRole.Speakers);
                    break;

                // SPEAKERS_DEVICE
                case EventAction.SpeakersDevicePrevious:
                    _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.Speakers, e.Source);
                    break;
                case EventAction.SpeakersDeviceNext:
                    _deviceChangeActionHandler.SetNextDevice(DeviceRole.Speakers, e.Source);
                    break;

                // CHATRENDER

                case EventAction.VolumeUpChatRender:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatRender, VolumeStep);
                    break;
                case EventAction.VolumeDownChatRender:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatRender, -VolumeStep);
                    break;
                case EventAction.ToggleMuteChatRender:
                    _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.ChatRender);
                    break;

                // STREAM_GAME_CHATRENDER

                case EventAction.VolumeUpStreamGameChatRender:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.ChatRender, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameChatRender:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.ChatRender, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameChatRender:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Game, DeviceRole.ChatRender);
                    break;

                // STREAM_CHAT_CHATRENDER

                case EventAction.VolumeUpStreamChatChatRender:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatRender, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatChatRender:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatRender, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatChatRender:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatRender);
                    break;

                // CHATRENDER_DEVICE
                case EventAction.ChatRenderDevicePrevious:
                    _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.ChatRender, e.Source);
                    break;
                case EventAction.ChatRenderDeviceNext:
                    _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatRender, e.Source);
                    break;

                // CHATCAPTURE

                case EventAction.VolumeUpChatCapture:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatCapture, VolumeStep);
                    break;
                case EventAction.VolumeDownChatCapture:
                    _volumeActionHandler.SetClassicVolume(e.Source, DeviceRole.ChatCapture, -VolumeStep);
                    break;
                case EventAction.ToggleMuteChatCapture:
                    _volumeActionHandler.SetClassicMute(e.Source, DeviceRole.ChatCapture);
                    break;

                // STREAM_GAME_CHATCAPTURE

                case EventAction.VolumeUpStreamGameChatCapture:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.ChatCapture, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamGameChatCapture:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Game, DeviceRole.ChatCapture, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamGameChatCapture:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Game, DeviceRole.ChatCapture);
                    break;

                // STREAM_CHAT_CHATCAPTURE

                case EventAction.VolumeUpStreamChatChatCapture:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatCapture, VolumeStep);
                    break;
                case EventAction.VolumeDownStreamChatChatCapture:
                    _volumeActionHandler.SetStreamVolume(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatCapture, -VolumeStep);
                    break;
                case EventAction.ToggleMuteStreamChatChatCapture:
                    _volumeActionHandler.SetStreamMute(e.Source, StreamRedirectionId.Chat, DeviceRole.ChatCapture);
                    break;

                // CHATCAPTURE_DEVICE
                case EventAction.ChatCaptureDevicePrevious:
                    _deviceChangeActionHandler.SetPreviousDevice(DeviceRole.ChatCapture, e.Source);
                    break;
                case EventAction.ChatCaptureDeviceNext:
                    _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatCapture, e.Source);
                    break;
            }
        }

        /// <summary>
        /// Callback for the websocket event. The payload must be a JObject, and anything else is
        /// logged as an error. After deserialization, events for other sub-applications are
        /// dropped, and action names the notification service doesn't know are logged at
        /// information level. Known actions get the value written through SetActionValueFromSystem,
        /// as a bool for ToggleMute and as a 0–1 float for VolumeControl. Any other action type is
        /// ignored.
        /// </summary>
        private void OnGgWebSocketActionDataChangedEventHandler(object data)
        {
            var jObj = data as JObject;
            if (jObj != null)
            {
                ActionValueChangedEventArgs eventArgs;
                try
                {
                    // Only JsonSerializationException is caught here; any other exception thrown
                    // during conversion propagates to the caller of this callback.
                    eventArgs = jObj.ToObject<ActionValueChangedEventArgs>();
                }
                catch (JsonSerializationException e)
                {
                    _logger.Error(e, $"Unexpected event data format: {data}");
                    return;
                }

                // Several sub-applications share this event, so only messages whose SubAppName
                // equals this application's constant are handled.
                if (eventArgs.SubAppName != Models.Constants.SubApplication.AppName)
                {
                    return;
                }

                // Looks up the action object by the name carried in the event.
                var action = _actionNotificationService.GetAction(eventArgs.ActionName);

                if (action == null)
                {
                    _logger.Information("unknown sonar action from EVENT_SUB_APP_ACTIONS_DATA_CHANGED event");
                    return;
                }

                switch (action.Type)
                {
                    case ActionType.ToggleMute:
                        // The (bool) cast is an unboxing cast, so Value must arrive as a boxed
                        // bool for a ToggleMute action.
                        var boolAction = action as IAction<bool>;
                        boolAction.SetActionValueFromSystem((bool)eventArgs.Value);
                        break;
                    case ActionType.VolumeControl:
                        var floatAction = action as IAction<float>;
                        // Volume values arrive on a 0–100 scale and are rescaled before they are
                        // stored on the action.
                        floatAction.SetActionValueFromSystem(GetVolumeValue(eventArgs.Value));
                        break;
                }
            }
            else
            {
                _logger.Error($"Unexpected event data: {data}");
            }
        }

        /// <summary>
        /// Converts the raw value to text with ToString and parses it with float.TryParse, which
        /// uses the current culture's number format. It then divides by 100, so 75 becomes 0.75 and
        /// 5 becomes 0.05. No clamping is applied, so 150 would give 1.5.
        /// </summary>
        private float GetVolumeValue(object actionValue)
        {
            if (!float.TryParse(actionValue.ToString(), out var volumeValue))
            {
                // An unparsable value is logged, and 0 is returned, so the action receives a
                // volume of 0.
                _logger.Error($"Unexpected value for action changed event data: {actionValue}");
                return 0;
            }

            return volumeValue / 100; // value between 0.00 - 1.00
        }
    }
}
