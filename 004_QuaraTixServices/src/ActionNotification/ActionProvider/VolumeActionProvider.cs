/*
 * Exposes Sonar volume and mute controls as a fixed list of 28 actions, and sends out each
 * control's new value whenever the volume service reports a change. CreateActions builds every
 * action once, from the constructor. Each action pairs a getter that reads the current state from
 * ISonarDeviceVolumeService with a setter that forwards hardware input to IVolumeActionHandler.
 * The constructor subscribes to eight service events, and each change handler finds the matching
 * action in the shared _actions list by type and target, then passes the new value to the base
 * class's SendActionValueChangedEvent. A mode change instead re-sends the current value of every
 * action that returns a non-null value, and volume levels from the getters or from stream events
 * are multiplied by 100 before they are sent.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Models.SubAppActions.ActionInfo;
using QuaraTix.Services.EventActionHandlers.Volume;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.SonarDevices;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.ActionNotification.ActionProvider
{
    /// <summary>
    /// ActionProvider subclass whose own state is the action table and three injected
    /// collaborators; GetActions exposes the table and CreateActions builds it.
    /// </summary>
    public class VolumeActionProvider : ActionProvider
    {
        /// <summary>
        /// Fixed step that the two classic master trigger actions hand to SetClassicMasterVolume:
        /// +0.05 for MASTER_VOLUME_UP and -0.05 for MASTER_VOLUME_DOWN, whatever value arrives with
        /// the trigger.
        /// </summary>
        private const float VolumeStep = 0.05f;
        
        /// <summary>
        /// Source of both the change events subscribed below and the current values that the action
        /// getters read.
        /// </summary>
        private readonly ISonarDeviceVolumeService _sonarDeviceVolumeService;
        /// <summary>
        /// Receives the set requests from every action setter, and each of those calls is tagged
        /// ActionSource.Hardware.
        /// </summary>
        private readonly IVolumeActionHandler _volumeActionHandler;
        private readonly ILogger _logger;
        /// <summary>
        /// Lookup table shared by every event handler and by GetActions. The initializer supplies
        /// an empty list, which the constructor replaces with the result of CreateActions.
        /// </summary>
        private readonly List<IActionBase> _actions = new List<IActionBase>();

        /// <summary>
        /// Throws ArgumentNullException for a null volume service, action handler or logger. The
        /// web socket service goes straight to the base constructor and is not checked here.
        /// </summary>
        public VolumeActionProvider(ISonarDeviceVolumeService sonarDeviceVolumeService, IVolumeActionHandler volumeActionHandler, IGGWebSocketService ggWebSocketService, ILogger logger) : base(ggWebSocketService)
        {
            _sonarDeviceVolumeService = sonarDeviceVolumeService ?? throw new ArgumentNullException(nameof(sonarDeviceVolumeService));
            _volumeActionHandler = volumeActionHandler ?? throw new ArgumentNullException(nameof(volumeActionHandler));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            // The subscriptions are made before _actions is filled. A handler that runs before the
            // assignment below searches the empty initial list, finds nothing and returns without
            // sending.
            _sonarDeviceVolumeService.StreamVolumeChangedEvent += OnStreamVolumeChangedHandler;
            _sonarDeviceVolumeService.StreamMuteChangedEvent += OnStreamMuteChangedEventHandler;
            _sonarDeviceVolumeService.ClassicMuteChangedEvent += OnClassicMuteChangedHandler;
            _sonarDeviceVolumeService.ClassicMasterMuteChangedEvent += OnClassicMasterMuteChangedHandler;
            _sonarDeviceVolumeService.ClassicMasterVolumeChangedEvent += OnClassicMasterVolumeChangedHandler;
            _sonarDeviceVolumeService.StreamMasterVolumeChangedEvent += OnStreamMasterVolumeChangedHandler;
            _sonarDeviceVolumeService.StreamMasterMuteChangedEvent += OnStreamMasterMuteChangedHandler;
            _sonarDeviceVolumeService.ModeChanged += OnModeChangedHandler;
            
            // The getter and setter lambdas built here read the service and handler fields each
            // time they run, not when they are created.
            _actions = CreateActions();
        }

        /// <summary>
        /// Returns the live list itself rather than a copy, so any change a caller makes to it also
        /// changes what the event handlers find.
        /// </summary>
        public override List<IActionBase> GetActions()
        {
            return _actions;
        }

        /// <summary>
        /// Re-sends the current value of each action after a Sonar mode change. Each value is read
        /// through the action's GetValue rather than taken from the event args, which are not used.
        /// Actions that return null are skipped. The whole loop sits in one try, so an exception
        /// from any action stops the remaining actions, and that exception is only logged.
        /// </summary>
        private void OnModeChangedHandler(object sender, ModeChangedEventArgs e)
        {
            try
            {
                foreach (IActionBase action in _actions)
                {
                    object value = action.GetValue();
                    if (value is not null)
                    {
                        SendActionValueChangedEvent(action, value);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Failed to handle actions at sonar mode change");
            }
        }

        /// <summary>
        /// Forwards a classic per-role mute change as a bool. If no Toggle ClassicVolume action
        /// matches the role, the lookup yields null and the event is dropped.
        /// </summary>
        private void OnClassicMuteChangedHandler(object sender, ClassicMuteChangedEventArgs e)
        {
            IActionBase action = GetClassicVolumeEventAction(ActionType.Toggle, e.Role);
            if(action is null)
            {
                return;
            }
            
            SendActionValueChangedEvent(action, e.IsMuted);
        }
        
        private void OnClassicMasterMuteChangedHandler(object sender, ClassicMasterMuteChangedEventArgs e)
        {
            // The lookup is fixed to the Toggle MasterVolumeMute action, which is index 25 in
            // CreateActions. Only IsMuted is read from the event.
            IActionBase action = GetClassicMasterVolumeEventAction(ActionType.Toggle, EventAction.MasterVolumeMute);
            if(action is null)
            {
                return;
            }
            
            SendActionValueChangedEvent(action, e.IsMuted);
        }
        
        /// <summary>
        /// Reports a classic master level change through one of the two trigger actions, chosen by
        /// the direction of the change.
        /// </summary>
        private void OnClassicMasterVolumeChangedHandler(object sender, ClassicMasterVolumeChangedEventArgs e)
        {
            // The result is Down only when the level fell, and a rise or an unchanged level counts
            // as Up. For example, 0.50 to 0.45 picks MasterVolumeDown, and 0.45 to 0.45 picks
            // MasterVolumeUp.
            EventAction eventAction = e.PreviousVolume > e.NewVolume ? EventAction.MasterVolumeDown : EventAction.MasterVolumeUp;
            IActionBase action = GetClassicMasterVolumeEventAction(ActionType.Trigger, eventAction);
            if(action is null)
            {
                return;
            }
            
            // NewVolume is sent as it arrives, without the multiplication by 100 that
            // GetActionValueFromType and GetVolume apply.
            SendActionValueChangedEvent(action, e.NewVolume);
        }
        
        /// <summary>
        /// Wraps the mute state in a VolumeSetting that sets only Id, Role and Muted. For the
        /// Toggle action found here, GetActionValueFromType reads only Muted.
        /// </summary>
        private void OnStreamMuteChangedEventHandler(object sender, StreamMuteChangedEventArgs e)
        {
            IActionBase action = GetStreamVolumeEventAction(ActionType.Toggle, e.Role, e.StreamId);
            if(action is null)
            {
                return;
            }
            
            SendStreamVolumeActionEvent(action, new VolumeSetting
            {
                Id = e.StreamId, 
                Role = e.Role, 
                Muted = e.IsMuted
            });
        }

        /// <summary>
        /// Follows the same path as the stream mute handler, but looks up the FiniteRange action
        /// and sets Volume. The level is then sent multiplied by 100, so 0.8 goes out as 80.
        /// </summary>
        private void OnStreamVolumeChangedHandler(object sender, StreamVolumeChangedEventArgs e)
        {
            IActionBase action = GetStreamVolumeEventAction(ActionType.FiniteRange, e.Role, e.StreamId);
            if(action is null)
            {
                return;
            }
            
            SendStreamVolumeActionEvent(action, new VolumeSetting
            {
                Id = e.StreamId, 
                Role = e.Role, 
                Volume = e.Volume
            });
        }

        /// <summary>
        /// A stream master level has no role, so the lookup uses only the redirection id and the
        /// VolumeSetting leaves Role unset.
        /// </summary>
        private void OnStreamMasterVolumeChangedHandler(object sender, StreamMasterVolumeChangedEventArgs e)
        {
            IActionBase action = GetStreamMasterVolumeEventAction(ActionType.FiniteRange, e.StreamId);
            if(action is null)
                return;
            
            SendStreamVolumeActionEvent(action, new VolumeSetting
            {
                Id = e.StreamId,
                Volume = e.Volume
            });
        }
        
        /// <summary>
        /// Mute counterpart of the master volume handler above: it finds the Toggle
        /// StreamMasterVolume action and sends e.IsMuted as a bool.
        /// </summary>
        private void OnStreamMasterMuteChangedHandler(object sender, StreamMasterMuteChangedEventArgs e)
        {
            IActionBase action = GetStreamMasterVolumeEventAction(ActionType.Toggle, e.StreamId);
            if(action is null)
                return;
            
            SendStreamVolumeActionEvent(action, new VolumeSetting
            {
                Id = e.StreamId,
                Muted = e.IsMuted
            });
        }

        /// <summary>
        /// Shared by the four stream handlers. It converts the VolumeSetting into the value the
        /// action's type expects, then sends it through the base class method.
        /// </summary>
        private void SendStreamVolumeActionEvent(IActionBase action, VolumeSetting data)
        {
            SendActionValueChangedEvent(action, GetActionValueFromType(action.Type, data));
        }

        /// <summary>
        /// Builds the fixed action table. Each entry holds an id, a name, an action type, its
        /// target (role, redirection or both), an EventAction, a getter for the current value and a
        /// setter for hardware input. Toggle entries are typed bool and FiniteRange entries float.
        /// Indices are grouped: 0 is the classic mic mute, 1 to 4 are the stream masters, 5 to 24
        /// hold a mute and a volume per role and redirection, and 25 to 27 are the classic master
        /// mute, up and down.
        /// </summary>
        public List<IActionBase> CreateActions()
        {
            // 3 * 8 + 4 = 28 matches the entries assigned below, at indices 0 to 27. Adding or
            // removing an entry means changing this count. An index past 27 throws, and a slot
            // left unassigned stays null, which makes x.Type in the lookups and GetValue in the
            // mode-change loop throw.
            int totalActions = 3 * 8 + 4;
            // Filling the list from an array of 28 nulls gives it a Count of 28, which the indexer
            // assignments need. A list that only had capacity 28 would throw
            // ArgumentOutOfRangeException on actions[0].
            List<IActionBase> actions = new(new IActionBase[totalActions]);
            //-------------------------------------
            // Classic mute range
            //-------------------------------------
            actions[0] = new ClassicVolume<bool>(
                new Guid("{8E480653-C2CE-4A24-89B3-679BDE3879C8}"), 
                "MIC_MUTE", 
                ActionType.Toggle,
                DeviceRole.ChatCapture, 
                EventAction.MicVolumeMute, 
                new [] { "streamer-mic" }, 
                () => _sonarDeviceVolumeService.GetClassicMute(DeviceRole.ChatCapture), 
                value => _volumeActionHandler.SetClassicMute(ActionSource.Hardware, DeviceRole.ChatCapture, value));
            
            //-------------------------------------
            // Stream master range
            //-------------------------------------
            actions[1] = new StreamMasterVolume<bool>(
                new Guid("{6DC5D1CC-8D57-4C0C-9D6E-B50A298ABEA7}"),
                "MONITOR_MASTER_MUTE",
                ActionType.Toggle,
                StreamRedirectionId.Monitoring,
                EventAction.MasterMonitorVolumeMute, 
                () => _sonarDeviceVolumeService.GetStreamerMasterMute(StreamRedirectionId.Monitoring), 
                value => _volumeActionHandler.SetStreamMasterMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, value));
            
            // Volume getters scale the service's level by 100 through GetVolume, so a stored 0.35
            // is reported as 35. The setter passes its value to the handler unchanged.
            actions[2] = new StreamMasterVolume<float>(
                new Guid("{134D10A9-C5EA-41F0-BA81-19272F1E1804}"),
                "MONITOR_MASTER_VOLUME",
                ActionType.FiniteRange,
                StreamRedirectionId.Monitoring,
                EventAction.MasterMonitorVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamerMasterVolume(StreamRedirectionId.Monitoring)), 
                value => _volumeActionHandler.SetStreamMasterVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, value));

            actions[3] = new StreamMasterVolume<bool>(
                new Guid("{6EAC10DB-6BD6-4C81-9395-C159547336BC}"), 
                "STREAMING_MASTER_MUTE",
                ActionType.Toggle,
                StreamRedirectionId.Streaming,
                EventAction.MasterStreamVolumeMute, 
                () => _sonarDeviceVolumeService.GetStreamerMasterMute(StreamRedirectionId.Streaming), 
                value => _volumeActionHandler.SetStreamMasterMute(ActionSource.Hardware, StreamRedirectionId.Streaming, value));

            actions[4] = new StreamMasterVolume<float>(
                new Guid("{74B564BC-F6D1-44AE-8D6C-D32ECF343EA0}"), 
                "STREAMING_MASTER_VOLUME",
                ActionType.FiniteRange,
                StreamRedirectionId.Streaming,
                EventAction.MasterStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamerMasterVolume(StreamRedirectionId.Streaming)), 
                value => _volumeActionHandler.SetStreamMasterVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, value));

            //-------------------------------------
            // Monitor game channel range
            //-------------------------------------
            actions[5] = new StreamVolume<bool>(
                new Guid("{B6C39EFC-E44E-4DA7-A6DB-8B05F26B00B5}"),
                "MONITOR_GAME_MUTE",
                ActionType.Toggle,
                DeviceRole.Game,
                StreamRedirectionId.Monitoring,
                EventAction.GameMonitorVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.Game),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Game, value));
            
            // Each stream role takes four consecutive entries: mute and volume for Monitoring,
            // then mute and volume for Streaming. Game fills indices 5 to 8, then ChatRender,
            // Media, Aux and ChatCapture follow in blocks of four.
            actions[6] = new StreamVolume<float>(
                new Guid("{5F2F099F-3BCD-442C-9D18-C77FCAF732FE}"), 
                "MONITOR_GAME_VOLUME",
                ActionType.FiniteRange,
                DeviceRole.Game,
                StreamRedirectionId.Monitoring, 
                EventAction.GameMonitorVolumeChanged,
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.Game)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Game, value));
            
            //-------------------------------------
            // Stream streaming game channel range
            //-------------------------------------
            actions[7] = new StreamVolume<bool>(
                new Guid("{ACD048BA-3AB4-4930-B7AC-C6BFA34F31D6}"),
                "STREAMING_GAME_MUTE",
                ActionType.Toggle,
                DeviceRole.Game,
                StreamRedirectionId.Streaming,
                EventAction.GameStreamVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.Game),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Game, value));
            
            actions[8] = new StreamVolume<float>(
                new Guid("{A07CD271-F6D3-408B-8993-BDE706B67E6C}"), 
                "STREAMING_GAME_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.Game,
                StreamRedirectionId.Streaming,
                EventAction.GameStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Streaming, DeviceRole.Game)), 
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Game, value));

            //-------------------------------------
            // Monitor chat channel range
            //-------------------------------------
            actions[9] = new StreamVolume<bool>(
                new Guid("{5455CEA5-5288-4BCA-9338-D4AA9F1F05C2}"),
                "MONITOR_CHAT_MUTE",
                ActionType.Toggle,
                DeviceRole.ChatRender,
                StreamRedirectionId.Monitoring,
                EventAction.ChatMonitorVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.ChatRender),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.ChatRender, value));
            
            actions[10] = new StreamVolume<float>(
                new Guid("{2C618160-53C7-4947-8FF9-5198B9A62C2B}"), 
                "MONITOR_CHAT_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.ChatRender,
                StreamRedirectionId.Monitoring,
                EventAction.ChatMonitorVolumeChanged,
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.ChatRender)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.ChatRender, value));
            
            //-------------------------------------
            // Stream streaming chat channel range
            //-------------------------------------
            actions[11] = new StreamVolume<bool>(
                new Guid("{68CD2570-2420-4EE6-A236-EFB56E453945}"),
                "STREAMING_CHAT_MUTE",
                ActionType.Toggle,
                DeviceRole.ChatRender,
                StreamRedirectionId.Streaming,
                EventAction.ChatStreamVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.ChatRender),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.ChatRender, value));
            
            actions[12] = new StreamVolume<float>(
                new Guid("{99C61E06-B318-49DC-9242-C077530E36C5}"), 
                "STREAMING_CHAT_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.ChatRender,
                StreamRedirectionId.Streaming,
                EventAction.ChatStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Streaming, DeviceRole.ChatRender)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.ChatRender, value));
            
            //-------------------------------------
            // Monitor media channel range
            //-------------------------------------
            actions[13] = new StreamVolume<bool>(
                new Guid("{24133743-B64D-4470-9ACC-57BD0FFC3B52}"),
                "MONITOR_MEDIA_MUTE",
                ActionType.Toggle,
                DeviceRole.Media,
                StreamRedirectionId.Monitoring,
                EventAction.MediaMonitorVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.Media),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Media, value));
            
            actions[14] = new StreamVolume<float>(
                new Guid("{DDDF46A5-AEBF-4B6B-97C7-7C2AADFBCFD4}"),
                "MONITOR_MEDIA_VOLUME",
                ActionType.FiniteRange,
                DeviceRole.Media,
                StreamRedirectionId.Monitoring,
                EventAction.MediaMonitorVolumeChanged,
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.Media)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Media, value)); 
            
            //-------------------------------------
            // Streaming media channel range
            //-------------------------------------
            actions[15] = new StreamVolume<bool>(
                new Guid("{B56CC766-55C1-42E5-9D74-BE361CC4541C}"), 
                "STREAMING_MEDIA_MUTE",
                ActionType.Toggle,
                DeviceRole.Media,
                StreamRedirectionId.Streaming,
                EventAction.MediaStreamVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.Media),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Media, value));

            actions[16] = new StreamVolume<float>(
                new Guid("{A4501205-B236-48FE-88CB-1C9897E57D16}"), 
                "STREAMING_MEDIA_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.Media,
                StreamRedirectionId.Streaming,
                EventAction.MediaStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Streaming, DeviceRole.Media)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Media, value));
            
            //-------------------------------------
            // Monitor aux channel range
            //-------------------------------------
            actions[17] = new StreamVolume<bool>(
                new Guid("{8C20DB29-D12D-451F-B5AD-E070A262A0B5}"),
                "MONITOR_AUX_MUTE",
                ActionType.Toggle,
                DeviceRole.Aux,
                StreamRedirectionId.Monitoring,
                EventAction.AuxMonitorVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.Aux),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Aux, value));
            
            actions[18] = new StreamVolume<float>(
                new Guid("{65270CE8-2DA9-42DC-A895-849165FBCD84}"),
                "MONITOR_AUX_VOLUME",
                ActionType.FiniteRange,
                DeviceRole.Aux,
                StreamRedirectionId.Monitoring,
                EventAction.AuxMonitorVolumeChanged,
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.Aux)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.Aux, value)); 
            
            //-------------------------------------
            // Streaming aux channel range
            //-------------------------------------
            actions[19] = new StreamVolume<bool>(
                new Guid("{CCCD5A5F-8EB9-4C62-B1D4-C8629C6F8F77}"), 
                "STREAMING_AUX_MUTE",
                ActionType.Toggle,
                DeviceRole.Aux,
                StreamRedirectionId.Streaming,
                EventAction.AuxStreamVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.Aux),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Aux, value));

            actions[20] = new StreamVolume<float>(
                new Guid("{B9705DB7-EC00-4DE3-8077-7025CF82DC1C}"), 
                "STREAMING_AUX_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.Aux,
                StreamRedirectionId.Streaming,
                EventAction.AuxStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Streaming, DeviceRole.Aux)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.Aux, value));
            
            //-------------------------------------
            // Monitor mic channel range
            //-------------------------------------
            actions[21] = new StreamVolume<bool>(
                new Guid("{4AFE986C-37A7-4EFC-A3DD-6DF3DEDE05EA}"), 
                "MONITOR_MIC_MUTE",
                ActionType.Toggle,
                DeviceRole.ChatCapture,
                StreamRedirectionId.Monitoring,
                EventAction.MicMonitorVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.ChatCapture),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.ChatCapture, value));
            
            // These mic entries use DeviceRole.ChatCapture, the same role as MIC_MUTE at index 0.
            // They use a StreamVolume target instead of a ClassicVolume one, and stream getters
            // and setters keyed by redirection.
            actions[22] = new StreamVolume<float>(
                new Guid("{3394A9F8-1CB0-4BED-85F7-08FD36913C99}"), 
                "MONITOR_MIC_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.ChatCapture,
                StreamRedirectionId.Monitoring,
                EventAction.MicMonitorVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.ChatCapture)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Monitoring, DeviceRole.ChatCapture, value));
            
            //-------------------------------------
            // Streaming mic channel range
            //-------------------------------------
            actions[23] = new StreamVolume<bool>(
                new Guid("{1CDB50A4-9C9A-46EC-A52A-0EB8A3FA6F17}"),
                "STREAMING_MIC_MUTE",
                ActionType.Toggle,
                DeviceRole.ChatCapture,
                StreamRedirectionId.Streaming,
                EventAction.MicStreamVolumeMute,
                () => _sonarDeviceVolumeService.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.ChatCapture),
                value => _volumeActionHandler.SetStreamMute(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.ChatCapture, value));
            
            actions[24] = new StreamVolume<float>(
                new Guid("{52D0136F-A2FE-4FF5-B582-FA91247E9960}"), 
                "STREAMING_MIC_VOLUME", 
                ActionType.FiniteRange,
                DeviceRole.ChatCapture,
                StreamRedirectionId.Streaming,
                EventAction.MicStreamVolumeChanged, 
                () => GetVolume(_sonarDeviceVolumeService.GetStreamingVolume(StreamRedirectionId.Streaming, DeviceRole.ChatCapture)),
                value => _volumeActionHandler.SetStreamVolume(ActionSource.Hardware, StreamRedirectionId.Streaming, DeviceRole.ChatCapture, value));
            
            //-------------------------------------
            // Classic master range
            //-------------------------------------
            actions[25] = new ClassicMasterVolume<bool>(
                new Guid("{F6ECC4A2-C209-47B1-8C71-3F57B32F223B}"), 
                "MASTER_MUTE", 
                ActionType.Toggle, 
                EventAction.MasterVolumeMute,
                Array.Empty<string>(),
                () => _sonarDeviceVolumeService.GetClassicMasterMute(), 
                value => _volumeActionHandler.SetClassicMasterMute(ActionSource.Hardware));
            
            // A trigger with no state to report: its getter returns string.Empty, and its setter
            // ignores the argument and always raises the classic master level by VolumeStep. The
            // MASTER_MUTE setter above likewise drops its value and calls SetClassicMasterMute
            // with only the source.
            actions[26] = new ClassicMasterVolume<object>(
                new Guid("{DB67F3B9-C6D1-4659-940C-8A12110C5F82}"), 
                "MASTER_VOLUME_UP", 
                ActionType.Trigger,
                EventAction.MasterVolumeUp,
                Array.Empty<string>(),
                () => string.Empty,
                value => _volumeActionHandler.SetClassicMasterVolume(ActionSource.Hardware, VolumeStep));

            // Mirror of the up trigger, passing -VolumeStep. Both triggers share the Trigger type
            // and the ClassicMasterVolume target, so only their EventAction tells them apart.
            actions[27] = new ClassicMasterVolume<object>(
                new Guid("{029AEB14-1610-4D7E-948E-B2E6767BA9F9}"),
                "MASTER_VOLUME_DOWN",
                ActionType.Trigger,
                EventAction.MasterVolumeDown,
                Array.Empty<string>(),
                () => string.Empty,
                value => _volumeActionHandler.SetClassicMasterVolume(ActionSource.Hardware, -VolumeStep));
            
            // The constructor stores this list in _actions. Calling CreateActions again builds new
            // action objects that the handlers never see, because they search only _actions.
            return actions;
        }
        
        /// <summary>
        /// Returns the first action of the given type whose IsAction accepts a StreamVolume built
        /// from the role and redirection. When nothing matches, List.Find returns null, and every
        /// caller then ignores the event.
        /// </summary>
        private IActionBase GetStreamVolumeEventAction(ActionType actionType, DeviceRole deviceRole, StreamRedirectionId redirectionId)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new StreamVolume(deviceRole, redirectionId)));
        }
        
        /// <summary>
        /// Same first-match search, using a StreamMasterVolume probe built from the redirection
        /// only, with no role.
        /// </summary>
        private IActionBase GetStreamMasterVolumeEventAction(ActionType actionType, StreamRedirectionId redirectionId)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new StreamMasterVolume(redirectionId)));
        }

        /// <summary>
        /// Classic per-role search. The table holds a single ClassicVolume entry, the ChatCapture
        /// mute at index 0.
        /// </summary>
        private IActionBase GetClassicVolumeEventAction(ActionType actionType, DeviceRole deviceRole)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new ClassicVolume(deviceRole)));
        }

        private IActionBase GetClassicMasterVolumeEventAction(ActionType actionType, EventAction eventAction)
        {
            // EventAction is checked as well, because MASTER_VOLUME_UP and MASTER_VOLUME_DOWN
            // share both the Trigger type and the same ClassicMasterVolume target, and type plus
            // target alone would always return the up entry first.
            return _actions.Find(x => x.Type == actionType && x.EventAction == eventAction && x.IsAction(new ClassicMasterVolume()));
        }

        /// <summary>
        /// Converts a service level to the reported scale, so 0.25 becomes 25.
        /// </summary>
        private static float GetVolume(float volume) => volume * 100f;

        /// <summary>
        /// Picks the field to send by action type. FiniteRange and Trigger send Volume times 100,
        /// Toggle sends Muted, and any other type throws NotImplementedException. The stream
        /// handlers only look up FiniteRange and Toggle actions, so they never reach the Trigger
        /// arm.
        /// </summary>
        private static object GetActionValueFromType(ActionType actionType, VolumeSetting data) => actionType switch
        {
            ActionType.FiniteRange => data.Volume * 100f,
            ActionType.Toggle => data.Muted,
            ActionType.Trigger => data.Volume * 100f,
            _ => throw new NotImplementedException("Unsupported volume setting changed")
        };
    }
}
