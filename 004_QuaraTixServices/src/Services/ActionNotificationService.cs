/*
 * Exposes a fixed catalogue of audio controls as named actions and keeps outside listeners in step
 * with their values. The constructor builds the catalogue once through GetActions and then
 * subscribes to volume, mode, device-out and locale events. Each entry ties an id, name, type,
 * mode and target to delegates that read or write the value on the volume or device-out service.
 * GetAction finds entries by name, and GetSubAppActions turns the catalogue into a SubAppActions
 * description with current values and localized labels. Volume, mute and mode events are mapped
 * back to matching entries and sent over the web socket as SonarEventActionDataChanged. A locale
 * change sends the whole description to the engine again.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Models.SubAppActions.ActionInfo;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Constants;
using QuaraTix.Models.EventsActions;
using QuaraTix.Services.EventActionHandlers.Volume;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// Owns the action list and is the only code here that maps service events to action ids.
    /// Outgoing slider values always use a 0 to 100 scale, produced by multiplying the service
    /// value by 100.
    /// </summary>
    public class ActionNotificationService : IActionNotificationService
    {
        /// <summary>
        /// Source tag passed to every third delegate in GetActions, so calls through the volume
        /// action handler and the system device-out setters are marked as coming from hardware.
        /// </summary>
        private const Models.SubAppActions.ActionSource ActionSourceHardware = Models.SubAppActions.ActionSource.Hardware;

        /// <summary>
        /// Supplies classic, stream and stream-master volume and mute values, plus the current
        /// ModeId. It also raises most of the events this class listens to.
        /// </summary>
        private readonly IVadVolumeService _volumeService;
        /// <summary>
        /// Used only inside the hardware delegates of the volume entries. Those delegates pass
        /// ActionSourceHardware along with the target and the value.
        /// </summary>
        private readonly IVolumeActionHandler _volumeActionHandler;
        /// <summary>
        /// Every value change leaves this class through SendEvent on this service, always with the
        /// SonarEventActionDataChanged event name.
        /// </summary>
        private readonly IGGWebSocketService _ggWebSocketService;
        /// <summary>
        /// Backs the headphone-out, line-out and audio-path entries. Its DeviceOutSettingChanged
        /// event is forwarded to the web socket without translation.
        /// </summary>
        private readonly IDeviceOutService _deviceOutService;
        private readonly ILogger _logger;
        /// <summary>
        /// Provides the current locale string and the localized action labels. Its GgLocaleChanged
        /// event triggers a full resend of the action description.
        /// </summary>
        private readonly IGGLocalizationService _ggLocalizationService;
        /// <summary>
        /// Receives the full SubAppActions description, but only when the locale changes.
        /// </summary>
        private readonly IEngineCommunicationService _engineCommunicationService;

        /// <summary>
        /// The empty initializer is replaced in the constructor by the list from GetActions.
        /// Entries are looked up in place and the list is never added to or removed from here.
        /// </summary>
        private readonly List<IActionBase> _actions = [];

        /// <summary>
        /// Any null dependency throws ArgumentNullException before the list is built or any event
        /// is subscribed, so a half-wired instance never receives events.
        /// </summary>
        public ActionNotificationService(
            IVadVolumeService volumeService,
            IGGWebSocketService ggWebSocketService,
            ILogger logger,
            IDeviceOutService deviceOutService,
            IVolumeActionHandler volumeActionHandler,
            IGGLocalizationService ggLocalizationService,
            IEngineCommunicationService engineCommunicationService)
        {
            _volumeService = volumeService ?? throw new ArgumentNullException(nameof(volumeService));
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _deviceOutService = deviceOutService ?? throw new ArgumentNullException(nameof(deviceOutService));
            _volumeActionHandler = volumeActionHandler ?? throw new ArgumentNullException(nameof(volumeActionHandler));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ggLocalizationService = ggLocalizationService ?? throw new ArgumentNullException(nameof(ggLocalizationService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));

            // The list is assigned before any handler is attached. Events raised after
            // subscription therefore search the full catalogue rather than the empty initializer
            // list. The delegates inside the list read the service fields when they are called, so
            // all fields are already set by then.
            _actions = GetActions();

            // From here on, service events can call the private handlers below on whatever thread
            // raises them. Each handler sends web socket or engine messages straight away.
            _volumeService.StreamVolumeChangedEvent += this.OnStreamVolumeChangedHandler;
            _volumeService.ClassicVolumeChangedEvent += this.OnClassicVolumeChangedHandler;
            _volumeService.ModeChanged += this.OnModeChangedHandler;
            _deviceOutService.DeviceOutSettingChanged += this.DeviceOutSettingChangedHandler;
            _volumeService.StreamMasterVolumeChangedEvent += this.OnStreamMasterVolumeChangedHandler;
            _ggLocalizationService.GgLocaleChanged += this.GgLocaleChangedEventHandler;
        }

        /// <summary>
        /// Finds an action by its Name string. Callers use the returned entry to read or set a
        /// single control.
        /// </summary>
        public IActionBase GetAction(string actionName)
        {
            // List.Find compares names with ordinal, case-sensitive equality and returns null when
            // no name matches. For example "mic_mute" returns null, while "MIC_MUTE" returns the
            // classic microphone mute entry. The names built in GetActions are distinct, so at
            // most one entry can match.
            return _actions.Find(x => x.Name == actionName);
        }
        
        /// <summary>
        /// Builds the description the engine receives. It holds app name, current mode, and for
        /// each action its id, name, type string, supported mode, tags, localized label and current
        /// value.
        /// </summary>
        public SubAppActions GetSubAppActions()
        {
            // Actions is a LINQ Select that runs lazily. Value getters and localization lookups
            // run when the result is enumerated, not when this method returns. An unsupported
            // action type therefore throws at that later point.
            return new SubAppActions()
            {
                SubAppName = SubApplication.AppName,
                SubAppMode = _volumeService.ModeId.ToString(),
                Actions = _actions.Select(action =>
                {
                    // Values depend on the type. A toggle sends its bool. A slider sends the
                    // service float times 100 with range 0 to 100 and step 1, so 0.35 becomes 35.
                    // A list sends the ToString text of its Feature. A null CurrentGGLocale
                    // becomes an empty locale string, and SupportedMode is wrapped in a
                    // one-element collection.
                    return new EngineAction()
                    {
                        Id = action.Id,
                        ActionName = action.Name,
                        ActionType = action.Type.ToActionTypeString(),
                        SupportedMode = [action.SupportedMode],
                        Tags = action.Tags,
                        Localization = new(_ggLocalizationService.CurrentGGLocale?? string.Empty, GetLocalizationText(action.EventAction)),
                        Data = action.Type switch
                        {
                            ActionType.ToggleAction => new Data()
                            {
                                Value = ((IAction<bool>)action).GetActionValue(),
                            },
                            ActionType.SliderAction => new Data()
                            {
                                Value = ((IAction<float>)action).GetActionValue() * 100,
                                MinValue = 0,
                                MaxValue = 100,
                                Delta = (float)1
                            },
                            ActionType.ListAction => new Data()
                            {
                                Value = ((IAction<Feature>)action).GetActionValue().ToString()
                            },
                            _ => throw new NotImplementedException($"Unsupported action type {action.Type}")
                        }
                    };
                })
            };
        }
        
        /// <summary>
        /// Re-announces the current value of every action after a mode change, one web socket event
        /// per action. The event arguments themselves are not read.
        /// </summary>
        private void OnModeChangedHandler(object sender, ModeChangedEventArgs e)
        {
            // The try covers the whole loop. If one action throws, for example on an unsupported
            // type or a failing getter, the remaining actions are not sent. The error is logged
            // and not passed back to the code that raised ModeChanged.
            try
            {
                foreach (var actionBase in _actions)
                {
                    // Scaling matches GetSubAppActions, so receivers get the same numbers from
                    // both paths. A slider at 0.8 is sent as 80 and a toggle as true or false.
                    object value = actionBase.Type switch
                    {
                        ActionType.ToggleAction => ((IAction<bool>)actionBase).GetActionValue(),
                        ActionType.SliderAction => ((IAction<float>)actionBase).GetActionValue() * 100,
                        ActionType.ListAction => ((IAction<Feature>)actionBase).GetActionValue().ToString(),
                        _ => throw new NotImplementedException("Unsupported action type")
                    };

                    // The value is boxed as object. Its runtime type (bool, float or string)
                    // follows the action type chosen above.
                    var args = new ActionValueChangedEventArgs(
                            SubApplication.AppName,
                            actionBase.Id,
                            actionBase.Name,
                            value);
                    _ggWebSocketService.SendEvent(WebSocketEvents.SonarEventActionDataChanged, args);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to handle actions at sonar mode change");
            }
        }

        /// <summary>
        /// Maps a classic volume event to the catalogue entry with the same action type and device
        /// role. It reports that entry's mute state to the web socket.
        /// </summary>
        private void OnClassicVolumeChangedHandler(object sender, ClassicVolumeChangedEventArgs e)
        {
            // Finds the first entry whose Type equals e.Type and whose IsAction accepts a
            // ClassicVolume descriptor for e.Role.
            var action = GetClassicVolumeEventAction(e.Type, e.Role);

            // Events with no matching entry are dropped silently, with nothing logged.
            if (action is null)
                return;

            // Only the Muted flag is sent, never the volume level. The only classic entry built in
            // GetActions is the microphone mute toggle.
            var value = e.Data.Muted;
            var args = new ActionValueChangedEventArgs(
                        SubApplication.AppName,
                        action.Id,
                        action.Name,
                        value);
            _ggWebSocketService.SendEvent(WebSocketEvents.SonarEventActionDataChanged, args);
        }

        /// <summary>
        /// Shared by the stream and stream-master handlers. It converts the event's VolumeSetting
        /// into the value the matched action reports.
        /// </summary>
        private void SendStreamVolumeActionEvent(IActionBase action, VolumeSetting data)
        {
            // A toggle reports Muted and a slider reports Volume times 100, so a volume of 0.6
            // goes out as 60. Any other type throws NotImplementedException. That exception is not
            // caught here, so it reaches the code that raised the event.
            object value = action.Type switch
            {
                ActionType.ToggleAction => data.Muted,
                ActionType.SliderAction => data.Volume * 100,
                _ => throw new NotImplementedException("Unsupported Stream volume setting changed"),
            };
            // The arguments carry the action's id and name, not the event's role or stream id, so
            // receivers see the same identity as in GetSubAppActions.
            var args = new ActionValueChangedEventArgs(
                    SubApplication.AppName,
                    action.Id,
                    action.Name,
                    value);
            _ggWebSocketService.SendEvent(WebSocketEvents.SonarEventActionDataChanged, args);
        }

        /// <summary>
        /// Handles per-role stream volume changes.
        /// </summary>
        private void OnStreamVolumeChangedHandler(object sender, StreamVolumeChangedEventArgs e)
        {
            // Role, stream id and type together select one entry. For the game role on Redir1,
            // type ToggleAction picks MONITOR_GAME_MUTE and SliderAction picks
            // MONITOR_GAME_VOLUME.
            var action = GetStreamVolumeEventAction(e.Type, e.Role, e.StreamId);

            // Combinations with no entry are ignored rather than reported.
            if (action is null)
                return;

            this.SendStreamVolumeActionEvent(action, e.Data);
        }

        /// <summary>
        /// Handles master volume changes for a whole stream redirection, which have no device role.
        /// </summary>
        private void OnStreamMasterVolumeChangedHandler(object sender, StreamMasterVolumeChangedEventArgs e)
        {
            // The stream id and type select among the master entries. For example, Redir0 with
            // SliderAction selects STREAMING_MASTER_VOLUME.
            var action = GetStreamMasterVolumeEventAction(e.Type, e.StreamId);

            if (action is null)
                return;

            SendStreamVolumeActionEvent(action, e.Data);
        }

        /// <summary>
        /// Builds the catalogue. Most entries take an id, name, action type, supported mode,
        /// target, EventAction, a setter, a getter and a hardware setter. The hardware setter goes
        /// through the volume action handler or the system-side device-out setter, tagged with
        /// ActionSourceHardware. The Guid and name of each entry are what the engine and web socket
        /// receivers see, so changing either changes the identity they get.
        /// </summary>
        private List<IActionBase> GetActions()
        {
            return
            [
                new ClassicVolume<bool>
                (
                    new Guid("{8E480653-C2CE-4A24-89B3-679BDE3879C8}"),
                    "MIC_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Broadcast,
                    DeviceRole.Microphone,
                    EventAction.MicMute,
                    tags:["streamer-mic"],
                    value =>
                    {
                        // MIC_MUTE is the only entry declared for ModeId.Broadcast, the only
                        // classic-volume entry, and the only one given the streamer-mic tag. Its
                        // first delegate writes straight to the volume service. Its third routes
                        // the same value through the action handler as a hardware action.
                        _volumeService.SetClassicMute(DeviceRole.Microphone, value);
                    },
                    () =>
                    {
                        // Reads the classic microphone mute flag from the volume service, the same
                        // state that the ClassicVolumeChanged events report.
                        return _volumeService.GetClassicMute(DeviceRole.Microphone);
                    },
                    (bool value) => _volumeActionHandler.SetClassicMute(ActionSourceHardware, DeviceRole.Microphone, value)
                ),
                new DeviceOutVolume<bool>
                (
                    new Guid("{D3509518-F4D9-42C0-B8F7-4E60D13FECFB}"),
                    "HEADPHONE_OUT_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    Feature.HeadsetOut,
                    EventAction.HeadphoneOutMute,
                    value =>
                    {
                        // Client-side writes go through SetDeviceOutMuteFromClient. The hardware
                        // delegate below calls SetDeviceOutMuteFromSystem with the hardware source
                        // instead, so the two origins reach the device-out service through
                        // different methods.
                        _deviceOutService.SetDeviceOutMuteFromClient(Feature.HeadsetOut, value);
                    },
                    () =>
                    {
                        // Reads the headphone-out mute from the device-out service for the
                        // HeadsetOut feature.
                        return _deviceOutService.GetDeviceOutMute(Feature.HeadsetOut);
                    },
                    value => _deviceOutService.SetDeviceOutMuteFromSystem(ActionSourceHardware, Feature.HeadsetOut, value)
                ),
                new DeviceOutVolume<float>
                (
                    new Guid("{F53AE66F-CFA6-4284-AF46-E6A20193D0F5}"),
                    "HEADPHONE_OUT_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    Feature.HeadsetOut,
                    EventAction.HeadphoneOutVolume,
                    value =>
                    {
                        // The float is in the service's own scale. GetSubAppActions and the change
                        // handlers multiply it by 100 for the 0 to 100 slider, so a stored 0.5 is
                        // shown as 50.
                        _deviceOutService.SetDeviceOutVolumeFromClient(Feature.HeadsetOut, value);
                    },
                    () =>
                    {
                        return _deviceOutService.GetDeviceOutVolume(Feature.HeadsetOut);
                    },
                    value => _deviceOutService.SetDeviceOutVolumeFromSystem(ActionSourceHardware, Feature.HeadsetOut, value)
                ),
                new DeviceOutVolume<bool>
                (
                    new Guid("{48671C99-3E71-477F-B7EB-59EAF193F695}"),
                    "LINE_OUT_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    Feature.Speakers5_1Out,
                    EventAction.LineOutMute,
                    value =>
                    {
                        // Both line-out entries target Feature.Speakers5_1Out. This mute and the
                        // volume below differ only in type, id, name and EventAction.
                        _deviceOutService.SetDeviceOutMuteFromClient(Feature.Speakers5_1Out, value);
                    },
                    () =>
                    {
                        return _deviceOutService.GetDeviceOutMute(Feature.Speakers5_1Out);
                    },
                    value => _deviceOutService.SetDeviceOutMuteFromSystem(ActionSourceHardware, Feature.Speakers5_1Out, value)
                ),
                new DeviceOutVolume<float>
                (
                    new Guid("{D57707D6-B302-45A5-8C24-7185F73D9A5B}"),
                    "LINE_OUT_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    Feature.Speakers5_1Out,
                    EventAction.LineOutVolume,
                    value =>
                    {
                        // Same client and system setter split as the headphone volume entry,
                        // applied to the Speakers5_1Out feature.
                        _deviceOutService.SetDeviceOutVolumeFromClient(Feature.Speakers5_1Out, value);
                    },
                    () =>
                    {
                        return _deviceOutService.GetDeviceOutVolume(Feature.Speakers5_1Out);
                    },
                    value => _deviceOutService.SetDeviceOutVolumeFromSystem(ActionSourceHardware, Feature.Speakers5_1Out, value)
                ),
                new StreamMasterVolume<bool>
                (
                    new Guid("{6DC5D1CC-8D57-4C0C-9D6E-B50A298ABEA7}"),
                    "MONITOR_MASTER_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMasterMute,
                    value =>
                    {
                        // Master entries take a redirection instead of a role. Entries named
                        // MONITOR_ use Redir1 and entries named STREAMING_ use Redir0, throughout
                        // this list.
                        _volumeService.SetStreamerMasterMute(StreamRedirectionId.Redir1, value);
                    },
                    () =>
                    {
                        // Reads the Redir1 master mute. Stream-master change events for Redir1
                        // with a toggle type are matched back to this entry.
                        return _volumeService.GetStreamerMasterMute(StreamRedirectionId.Redir1);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMasterMute(ActionSourceHardware, StreamRedirectionId.Redir1, value)
                ),
                new StreamMasterVolume<float>
                (
                    new Guid("{134D10A9-C5EA-41F0-BA81-19272F1E1804}"),
                    "MONITOR_MASTER_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMasterVolume,
                    value =>
                    {
                        // Argument order differs between overloads. SetStreamMasterVolume takes
                        // redirection, value, then source, while SetStreamMasterMute takes source
                        // first. New entries must follow each method's own order.
                        _volumeService.SetStreamerMasterVolume(StreamRedirectionId.Redir1, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamerMasterVolume(StreamRedirectionId.Redir1);
                    },
                    (float value) => _volumeActionHandler.SetStreamMasterVolume(StreamRedirectionId.Redir1, value, ActionSourceHardware)
                ),
                new StreamMasterVolume<bool>
                (
                    new Guid("{6EAC10DB-6BD6-4C81-9395-C159547336BC}"),
                    "STREAMING_MASTER_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamMasterMute,
                    value =>
                    {
                        // The streaming-side master mute, on Redir0, mirrors the monitor master
                        // mute entry above.
                        _volumeService.SetStreamerMasterMute(StreamRedirectionId.Redir0, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamerMasterMute(StreamRedirectionId.Redir0);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMasterMute(ActionSourceHardware, StreamRedirectionId.Redir0, value)
                ),
                new StreamMasterVolume<float>
                (
                    new Guid("{74B564BC-F6D1-44AE-8D6C-D32ECF343EA0}"),
                    "STREAMING_MASTER_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamMasterVolume,
                    value =>
                    {
                        // Writes the Redir0 master volume directly to the volume service, without
                        // the action handler or a source tag.
                        _volumeService.SetStreamerMasterVolume(StreamRedirectionId.Redir0, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamerMasterVolume(StreamRedirectionId.Redir0);
                    },
                    (float value) => _volumeActionHandler.SetStreamMasterVolume(StreamRedirectionId.Redir0, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{B6C39EFC-E44E-4DA7-A6DB-8B05F26B00B5}"),
                    "MONITOR_GAME_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Game,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorGameMute,
                    value =>
                    {
                        // Each role has four stream entries, mute and volume for both Redir1 and
                        // Redir0. GetStreamVolumeEventAction tells them apart by action type
                        // together with role and redirection.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Game, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Game);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir1, DeviceRole.Game, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{5F2F099F-3BCD-442C-9D18-C77FCAF732FE}"),
                    "MONITOR_GAME_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Game,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorGameVolume,
                    value =>
                    {
                        // SetStreamVolume on the handler takes redirection, role, value and
                        // source, while SetStreamMute takes source first. The hardware delegates
                        // follow these different orders.
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Game, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Game);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir1, DeviceRole.Game, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{ACD048BA-3AB4-4930-B7AC-C6BFA34F31D6}"),
                    "STREAMING_GAME_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Game,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamGameMute,
                    value =>
                    {
                        // Streaming side (Redir0) of the game mute pair. It differs from the
                        // monitor entry only in redirection, id, name and EventAction.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Game, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Game);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir0, DeviceRole.Game, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{A07CD271-F6D3-408B-8993-BDE706B67E6C}"),
                    "STREAMING_GAME_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Game,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamGameVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Game, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Game);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir0, DeviceRole.Game, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{5455CEA5-5288-4BCA-9338-D4AA9F1F05C2}"),
                    "MONITOR_CHAT_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Chat,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorChatMute,
                    value =>
                    {
                        // Chat entries repeat the game pattern with DeviceRole.Chat across the
                        // same two redirections.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Chat, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Chat);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir1, DeviceRole.Chat,value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{2C618160-53C7-4947-8FF9-5198B9A62C2B}"),
                    "MONITOR_CHAT_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Chat,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorChatVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Chat, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Chat);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir1, DeviceRole.Chat, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{68CD2570-2420-4EE6-A236-EFB56E453945}"),
                    "STREAMING_CHAT_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Chat,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamChatMute,
                    value =>
                    {
                        // Redir0 chat mute, reported under the ChatStream label through
                        // EventAction.StreamChatMute.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Chat, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Chat);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir0, DeviceRole.Chat, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{99C61E06-B318-49DC-9242-C077530E36C5}"),
                    "STREAMING_CHAT_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Chat,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamChatVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Chat, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Chat);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir0, DeviceRole.Chat, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{24133743-B64D-4470-9ACC-57BD0FFC3B52}"),
                    "MONITOR_MEDIA_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.MultiMedia,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMediaMute,
                    value =>
                    {
                        // Media entries use DeviceRole.MultiMedia. Their EventAction names start
                        // with Monitor for Redir1 and Stream for Redir0.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.MultiMedia, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.MultiMedia);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir1, DeviceRole.MultiMedia, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{DDDF46A5-AEBF-4B6B-97C7-7C2AADFBCFD4}"),
                    "MONITOR_MEDIA_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.MultiMedia,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMediaVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.MultiMedia, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.MultiMedia);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir1, DeviceRole.MultiMedia, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{B56CC766-55C1-42E5-9D74-BE361CC4541C}"),
                    "STREAMING_MEDIA_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.MultiMedia,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamStreamingMute,
                    value =>
                    {
                        // STREAMING_MEDIA_MUTE uses EventAction.StreamStreamingMute and its volume
                        // pair uses StreamStreamingVolume. GetLocalizationText maps both to the
                        // MediaStream label.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.MultiMedia, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.MultiMedia);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir0, DeviceRole.MultiMedia, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{A4501205-B236-48FE-88CB-1C9897E57D16}"),
                    "STREAMING_MEDIA_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.MultiMedia,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamStreamingVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.MultiMedia, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.MultiMedia);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir0, DeviceRole.MultiMedia, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{8C20DB29-D12D-451F-B5AD-E070A262A0B5}"),
                    "MONITOR_AUX_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Auxillary,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorAuxMute,
                    value =>
                    {
                        // Aux entries use DeviceRole.Auxillary, spelled as the enum member is
                        // declared.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Auxillary, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Auxillary);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir1, DeviceRole.Auxillary, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{65270CE8-2DA9-42DC-A895-849165FBCD84}"),
                    "MONITOR_AUX_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Auxillary,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorAuxVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Auxillary, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Auxillary);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir1, DeviceRole.Auxillary, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{CCCD5A5F-8EB9-4C62-B1D4-C8629C6F8F77}"),
                    "STREAMING_AUX_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Auxillary,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamAuxMute,
                    value =>
                    {
                        // Redir0 aux mute. Its localized label is AuxStream, the same as its
                        // volume pair.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Auxillary, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Auxillary);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir0, DeviceRole.Auxillary, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{B9705DB7-EC00-4DE3-8077-7025CF82DC1C}"),
                    "STREAMING_AUX_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Auxillary,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamAuxVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Auxillary, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Auxillary);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir0, DeviceRole.Auxillary, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{4AFE986C-37A7-4EFC-A3DD-6DF3DEDE05EA}"),
                    "MONITOR_MIC_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Microphone,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMicMute,
                    value =>
                    {
                        // These stream entries for the microphone role are separate from the
                        // classic MIC_MUTE entry. They are matched only by stream volume events,
                        // never by classic volume events.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Microphone, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir1, DeviceRole.Microphone);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir1, DeviceRole.Microphone, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{3394A9F8-1CB0-4BED-85F7-08FD36913C99}"),
                    "MONITOR_MIC_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Microphone,
                    StreamRedirectionId.Redir1,
                    EventAction.MonitorMicVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Microphone, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir1, DeviceRole.Microphone);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir1, DeviceRole.Microphone, value, ActionSourceHardware)
                ),
                new StreamVolume<bool>
                (
                    new Guid("{1CDB50A4-9C9A-46EC-A52A-0EB8A3FA6F17}"),
                    "STREAMING_MIC_MUTE",
                    ActionType.ToggleAction,
                    ModeId.Personal,
                    DeviceRole.Microphone,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamMicMute,
                    value =>
                    {
                        // Redir0 microphone mute, labelled MicStream, while the classic microphone
                        // mute uses the separate MicMute label.
                        _volumeService.SetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Microphone, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingMute(StreamRedirectionId.Redir0, DeviceRole.Microphone);
                    },
                    (bool value) => _volumeActionHandler.SetStreamMute(ActionSourceHardware, StreamRedirectionId.Redir0, DeviceRole.Microphone, value)
                ),
                new StreamVolume<float>
                (
                    new Guid("{52D0136F-A2FE-4FF5-B582-FA91247E9960}"),
                    "STREAMING_MIC_VOLUME",
                    ActionType.SliderAction,
                    ModeId.Personal,
                    DeviceRole.Microphone,
                    StreamRedirectionId.Redir0,
                    EventAction.StreamMicVolume,
                    value =>
                    {
                        _volumeService.SetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Microphone, value);
                    },
                    () =>
                    {
                        return _volumeService.GetStreamingVolume(StreamRedirectionId.Redir0, DeviceRole.Microphone);
                    },
                    (float value) => _volumeActionHandler.SetStreamVolume(StreamRedirectionId.Redir0, DeviceRole.Microphone, value, ActionSourceHardware)
                ),
                new GenericAction<Feature>
                (
                    new Guid("{AE39E61F-AF9E-48C3-AA2F-1F4544B233AA}"),
                    "AUDIO_PATH",
                    ActionType.ListAction,
                    ModeId.Personal,
                    EventAction.OutPathSwitch,
                    tags: [],
                    value =>
                    {
                        // AUDIO_PATH is the only list action. It takes only a setter and a getter,
                        // with no hardware delegate and an empty tag list. Its value reaches
                        // receivers as the ToString text of the selected Feature.
                        _deviceOutService.SetDeviceOut(value);
                    },
                    () =>
                    {
                        // Reads the currently selected output path from the device-out service.
                        return _deviceOutService.GetDeviceOut();
                    }
                )
            ];
        }

        /// <summary>
        /// Returns the first entry whose Type matches and whose IsAction accepts a StreamVolume
        /// descriptor for the role and redirection, or null if none does. A fresh descriptor is
        /// built on every call.
        /// </summary>
        private IActionBase GetStreamVolumeEventAction(Models.SubAppActions.ActionType actionType, DeviceRole deviceRole, StreamRedirectionId redirectionId)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new StreamVolume(deviceRole, redirectionId)));
        }

        /// <summary>
        /// Same lookup as above for stream master entries, with a descriptor that carries only the
        /// redirection.
        /// </summary>
        private IActionBase GetStreamMasterVolumeEventAction(Models.SubAppActions.ActionType actionType, StreamRedirectionId redirectionId)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new StreamMasterVolume(redirectionId)));
        }

        /// <summary>
        /// Same lookup for classic volume entries, with a descriptor that carries only the device
        /// role.
        /// </summary>
        private IActionBase GetClassicVolumeEventAction(Models.SubAppActions.ActionType actionType, DeviceRole deviceRole)
        {
            return _actions.Find(x => x.Type == actionType && x.IsAction(new ClassicVolume(deviceRole)));
        }

        /// <summary>
        /// Returns the localized label for an action, or an empty string when no labels are loaded.
        /// </summary>
        private string GetLocalizationText(EventAction eventAction)
        {
            // Both Quaratix and its Actions can be missing, for example before localization data
            // arrives. The null-conditional stops at the first null.
            var actionsLocalization = _ggLocalizationService.Quaratix?.Actions;
            if (actionsLocalization is null)
                return string.Empty;
            // Mute and volume entries for the same target share one label. For example,
            // MonitorGameMute and MonitorGameVolume both give GameMonitor. Any EventAction not
            // listed falls to an empty string instead of throwing.
            string result = eventAction switch
            {
                EventAction.MonitorAuxVolume => actionsLocalization.AuxMonitor,
                EventAction.MonitorAuxMute => actionsLocalization.AuxMonitor,
                EventAction.StreamAuxVolume => actionsLocalization.AuxStream,
                EventAction.StreamAuxMute => actionsLocalization.AuxStream,
                EventAction.MonitorChatVolume => actionsLocalization.ChatMonitor,
                EventAction.MonitorChatMute => actionsLocalization.ChatMonitor,
                EventAction.StreamChatVolume => actionsLocalization.ChatStream,
                EventAction.StreamChatMute => actionsLocalization.ChatStream,
                EventAction.MonitorGameVolume => actionsLocalization.GameMonitor,
                EventAction.MonitorGameMute => actionsLocalization.GameMonitor,
                EventAction.StreamGameVolume => actionsLocalization.GameStream,
                EventAction.StreamGameMute => actionsLocalization.GameStream,
                EventAction.MonitorMasterMute => actionsLocalization.MasterMonitor,
                EventAction.MonitorMasterVolume => actionsLocalization.MasterMonitor,
                EventAction.StreamMasterVolume => actionsLocalization.MasterStream,
                EventAction.StreamMasterMute => actionsLocalization.MasterStream,
                EventAction.MonitorMediaVolume => actionsLocalization.MediaMonitor,
                EventAction.MonitorMediaMute => actionsLocalization.MediaMonitor,
                EventAction.StreamStreamingVolume => actionsLocalization.MediaStream,
                EventAction.StreamStreamingMute => actionsLocalization.MediaStream,
                EventAction.MonitorMicVolume => actionsLocalization.MicMonitor,
                EventAction.MonitorMicMute => actionsLocalization.MicMonitor,
                EventAction.MicMute => actionsLocalization.MicMute,
                EventAction.StreamMicVolume => actionsLocalization.MicStream,
                EventAction.StreamMicMute => actionsLocalization.MicStream,
                EventAction.HeadphoneOutVolume => actionsLocalization.HeadphoneOut,
                EventAction.HeadphoneOutMute => actionsLocalization.HeadphoneOut,
                EventAction.LineOutVolume => actionsLocalization.LineOut,
                EventAction.LineOutMute => actionsLocalization.LineOut,
                EventAction.OutPathSwitch => actionsLocalization.OutPathSwitch,
                _ => string.Empty
            };
            return result;
        }

        /// <summary>
        /// The device-out service already builds ActionValueChangedEventArgs itself. These are
        /// passed straight to the web socket, with no lookup or scaling as the stream handlers do.
        /// </summary>
        private void DeviceOutSettingChangedHandler(object sender, ActionValueChangedEventArgs e)
        {
            _ggWebSocketService.SendEvent(WebSocketEvents.SonarEventActionDataChanged, e);
        }

        /// <summary>
        /// A locale change makes every label in the last description out of date. The whole
        /// description is rebuilt and sent again, not just the labels.
        /// </summary>
        private void GgLocaleChangedEventHandler(object sender, GgLocaleEventArgs e)
        {
            // GetSubAppActions reads CurrentGGLocale and the label tables at enumeration time. The
            // description sent here therefore picks up the new locale once the localization
            // service has applied it.
            _engineCommunicationService.SendActionsToEngine(this.GetSubAppActions());
        }
    }
}
