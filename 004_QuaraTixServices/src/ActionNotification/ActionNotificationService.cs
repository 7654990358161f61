/*
 * Gathers the actions built by all the injected action providers once, when the service is
 * constructed, and turns them into the sub-app action list that is sent to the engine.
 * GetSubAppActions maps each cached action to an EngineAction. Each EngineAction carries the
 * action's id, name, type string, tags and current value, a localization made of the current GG
 * locale and a label chosen by event action, and metadata chosen by action type. GetAction looks
 * up one of the same cached actions by name. When the localization service reports a locale
 * change, the handler rebuilds the whole list and pushes it to the engine, so labels follow the
 * new language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Services.ActionNotification.ActionProvider;
using QuaraTix.Services.Engine;
using QuaraTix.Services.GGLocalization;

namespace QuaraTix.Services.ActionNotification
{
    public class ActionNotificationService : IActionNotificationService
    {
        private readonly IGGLocalizationService _ggLocalizationService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IEnumerable<IActionProvider> _actionProviders;
        /// <summary>
        /// The constructor replaces this with the new list built by GetActions. Later changes to a
        /// provider's own list therefore don't show up here, and the empty list from the
        /// initializer is discarded.
        /// </summary>
        private readonly List<IActionBase> _actions = new List<IActionBase>();

        public ActionNotificationService(
            IGGLocalizationService ggLocalizationService,
            IEngineCommunicationService engineCommunicationService,
            IEnumerable<IActionProvider> actionProviders)
        {
            _ggLocalizationService = ggLocalizationService ?? throw new ArgumentNullException(nameof(ggLocalizationService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _actionProviders = actionProviders ?? throw new ArgumentNullException(nameof(actionProviders));

            // The actions are collected before the locale subscription, so the handler, which
            // reads _actions through GetSubAppActions, never sees an unfilled list.
            _actions = GetActions();

            _ggLocalizationService.GgLocaleChanged += GgLocaleChangedEventHandler;
        }

        public IActionBase GetAction(string actionName)
        {
            // Linear search on the exact, case-sensitive name. It returns null when no action
            // matches, and the first match when two providers use the same name.
            var action = _actions.Find(x => x.Name == actionName);

            return action;
        }

        public SubAppActions GetSubAppActions()
        {
            // Built anew on each call, so values and labels reflect the moment the action list is
            // read. FiniteRange actions get a 0–100 range with step 1, and Trigger and Toggle get
            // empty metadata. Any other type throws NotImplementedException when the Select
            // mapping reaches it. A null current locale becomes an empty string.
            var subAppActions = new SubAppActions
            {
                SubAppName = Models.Constants.SubApplication.AppName,

                Actions = _actions.Select(action => new EngineAction
                {
                    Id = action.Id,
                    ActionName = action.Name,
                    ActionType = action.Type.ToActionTypeString(),
                    Tags = action.Tags,
                    Localization = new Localization(_ggLocalizationService.CurrentGGLocale ?? string.Empty, 
                        GetLocalizationText(action.EventAction)),
                    Value = action.GetValue(),
                    Metadata = action.Type switch
                    {
                        ActionType.Trigger => new Metadata(),
                        ActionType.FiniteRange => new Metadata { MinValue = 0, MaxValue = 100, Delta = 1 },
                        ActionType.Toggle => new Metadata(),
                        _ => throw new NotImplementedException($"Unsupported action type {action.Type}")
                    }
                })
            };

            return subAppActions;
        }

        private List<IActionBase> GetActions()
        {
            // Flattens every provider's list into one new list, in the order the providers are
            // enumerated. Duplicates are kept.
            return _actionProviders.SelectMany(provider => provider.GetActions()).ToList();
        }

        private string GetLocalizationText(EventAction eventAction)
        {
            // Either Quaratix or its Actions section may be null; the null-conditional then yields
            // null, and the check below returns empty text.
            var ggLocalization = _ggLocalizationService.Quaratix?.Actions;

            if (ggLocalization == null)
            {
                return string.Empty;
            }

            // Paired events share one label. For example, AuxMonitorVolumeMute and
            // AuxMonitorVolumeDown both map to AuxMonitor, while MicVolumeMute has its own MicMute
            // label. Any event action not listed gets an empty string rather than an error.
            return eventAction switch {
                EventAction.AuxMonitorVolumeMute => ggLocalization.AuxMonitor,
                EventAction.AuxMonitorVolumeDown => ggLocalization.AuxMonitor,
                EventAction.AuxStreamVolumeMute => ggLocalization.AuxStream,
                EventAction.AuxStreamVolumeDown => ggLocalization.AuxStream,
                EventAction.ChatMonitorVolumeMute => ggLocalization.ChatMonitor,
                EventAction.ChatMonitorVolumeDown => ggLocalization.ChatMonitor,
                EventAction.ChatStreamVolumeMute => ggLocalization.ChatStream,
                EventAction.ChatStreamVolumeDown => ggLocalization.ChatStream,
                EventAction.GameMonitorVolumeMute => ggLocalization.GameMonitor,
                EventAction.GameMonitorVolumeDown => ggLocalization.GameMonitor,
                EventAction.GameStreamVolumeMute => ggLocalization.GameStream,
                EventAction.GameStreamVolumeDown => ggLocalization.GameStream,
                EventAction.MasterMonitorVolumeDown => ggLocalization.MasterMonitor,
                EventAction.MasterMonitorVolumeUp => ggLocalization.MasterMonitor,
                EventAction.MasterStreamVolumeDown => ggLocalization.MasterStream,
                EventAction.MasterStreamVolumeUp => ggLocalization.MasterStream,
                EventAction.MediaMonitorVolumeMute => ggLocalization.MediaMonitor,
                EventAction.MediaMonitorVolumeDown => ggLocalization.MediaMonitor,
                EventAction.MediaStreamVolumeMute => ggLocalization.MediaStream,
                EventAction.MediaStreamVolumeDown => ggLocalization.MediaStream,
                EventAction.MicMonitorVolumeMute => ggLocalization.MicMonitor,
                EventAction.MicMonitorVolumeDown => ggLocalization.MicMonitor,
                EventAction.MicVolumeMute => ggLocalization.MicMute,
                EventAction.MicStreamVolumeMute => ggLocalization.MicStream,
                EventAction.MicStreamVolumeDown => ggLocalization.MicStream,
                EventAction.MasterVolumeMute => ggLocalization.MasterMute,
                EventAction.MasterVolumeUp => ggLocalization.MasterVolumeUp,
                EventAction.MasterVolumeDown => ggLocalization.MasterVolumeDown,
                EventAction.GameNextDevice => ggLocalization.GameDeviceSwitch,
                EventAction.ChatNextDevice => ggLocalization.ChatDeviceSwitch,
                EventAction.MediaNextDevice => ggLocalization.MediaDeviceSwitch,
                EventAction.AuxNextDevice => ggLocalization.AuxDeviceSwitch,
                EventAction.MicNextDevice => ggLocalization.MicDeviceSwitch,
                EventAction.ChatMixChat => ggLocalization.ChatMixChat,
                EventAction.ChatMixGame => ggLocalization.ChatMixGame,
                _ => string.Empty
            };
        }

        private void GgLocaleChangedEventHandler(object sender, GgLocaleEventArgs e)
        {
            // The event arguments are ignored. The full action list is rebuilt so that
            // CurrentGGLocale and every label are read again before sending.
            _engineCommunicationService.SendActionsToEngine(GetSubAppActions());
        }
    }
}
