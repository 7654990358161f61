/*
 * Turns volume and mute requests for classic and stream modes into changes on the device volume
 * service; requests are either relative steps or absolute values. Each change is then reported to
 * the frontend as a volume data event over the websocket and as an overlay event, and most
 * operations also send an analytics event. Every public method holds _lock while it reads the
 * current value, computes and stores the new one and reports it, so concurrent requests are
 * applied one after another. Role-based methods must first pass ValidateAction, while master-level
 * methods have no role and skip it. Only InvalidOperationException is caught and logged as a
 * warning; send failures are logged inside SendVolumeDataToClient.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Overlays;
using OverlayEvent = QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.Volumes;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Overlays;
using QuaraTix.Services.SonarDevices;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuaraTix.Services.EventActionHandlers.Volume
{
    public class VolumeActionHandler : IVolumeActionHandler
    {
        /// <summary>
        /// Analytics identifiers: the first two name the setting that changed, and Master is used
        /// as volumeId in place of a role name when a master level changes.
        /// </summary>
        private const string VolumeAnalyticsId = "Volume";
        private const string MuteAnalyticsId = "Mute";
        private const string MasterAnalyticsId = "Master";

        private readonly ISonarDeviceVolumeService _volumeService;
        private readonly ILogger _logger;
        private readonly IAnalyticsService _analyticsService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IOverlaysService _overlaysService;
        private readonly ISonarDeviceService _sonarDeviceService;

        /// <summary>
        /// Shared by every public method so that reading the old value and writing the new one
        /// cannot interleave with another request. Without it, two steps arriving together could
        /// both start from the same old value, and one of them would be lost.
        /// </summary>
        private readonly object _lock = new();

        public VolumeActionHandler(ISonarDeviceVolumeService volumeService, ILogger logger, IAnalyticsService analyticsService, IWebSocketConnectionManager webSocketConnectionManager, IOverlaysService overlaysService, ISonarDeviceService sonarDeviceService)
        {
            _volumeService = volumeService ?? throw new ArgumentNullException(nameof(volumeService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _overlaysService = overlaysService ?? throw new ArgumentNullException(nameof(overlaysService));
            _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
        }

        /// <summary>
        /// Steps one role's classic volume. A role that fails ValidateAction returns before any
        /// read, so nothing is sent, shown or tracked.
        /// </summary>
        public void SetClassicVolume(ActionSource source, DeviceRole role, float volumeStep)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    // Steps are relative: an old value of 0.95 with a step of 0.1 gives 1.05,
                    // which is clamped to 1, and a step of -0.3 from 0.2 gives 0.
                    var oldValue = _volumeService.GetClassicVolume(role);
                    var newValue = Math.Clamp(oldValue + volumeStep, 0, 1);
                    // This setter takes no notify flag. The returned data, not newValue, is what
                    // goes to the frontend.
                    var data = _volumeService.SetClassicVolume(role, newValue);
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(volumeStep);
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(role, null, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);

                    // Values are formatted with the invariant culture so the decimal separator is
                    // a period whatever the machine's locale, e.g. 0.5 becomes "0.5", not "0,5".
                    TrackClassicEvent(VolumeAnalyticsId, role.ToString(), oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is handled here. Any other exception from the
                // services propagates to the caller, and the lock statement still releases _lock.
                _logger.Warning(ex, $"cannot change classic {role} volume");
            }
        }

        /// <summary>
        /// Steps the classic master volume; the master level has no role, so there is no
        /// ValidateAction check.
        /// </summary>
        public void SetClassicMasterVolume(ActionSource source, float volumeStep)
        {
            try
            {
                lock (_lock)
                {
                    var oldValue = _volumeService.ClassicMasterVolume;
                    var newValue = Math.Clamp(oldValue + volumeStep, 0, 1);
                    // ShouldNotify passes true only for requests from the Web source.
                    var data = _volumeService.SetClassicMasterVolume(newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(volumeStep);
                    // A null role together with a null redirection marks the classic master level
                    // in the overlay event.
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(null, null, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);

                    TrackClassicEvent(VolumeAnalyticsId, MasterAnalyticsId, oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change classic master volume");
            }
        }

        /// <summary>
        /// Relative change to one role within a stream redirection. Unlike the absolute setter, it
        /// always passes needNotify true and records analytics.
        /// </summary>
        public void AdjustStreamVolume(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, float volumeStep)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    // Stream volume is looked up by both redirection and role.
                    var oldValue = _volumeService.GetStreamingVolume(redirectionId, role);
                    var newValue = Math.Clamp(oldValue + volumeStep, 0, 1);
                    var data = _volumeService.SetStreamingVolume(redirectionId, role, newValue, needNotify: true);
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(volumeStep);
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(role, redirectionId, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);

                    TrackStreamEvent(VolumeAnalyticsId, redirectionId, role.ToString(), oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} of {role} volume");
            }
        }

        /// <summary>
        /// Absolute setter: the value is clamped to 0..1, the step is derived only for the overlay
        /// direction, and no analytics event is tracked. Example: old 0.4 and value 1.3 give 1, a
        /// step of 0.6 and direction Up; a value equal to the old one gives a step of 0, which
        /// GetOverlayVolumeDirection reports as Down.
        /// </summary>
        public void SetStreamVolume(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, float value)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    var newValue = Math.Clamp(value, 0, 1);
                    var oldValue = _volumeService.GetStreamingVolume(redirectionId, role);
                    var step = newValue - oldValue;
                    var data = _volumeService.SetStreamingVolume(redirectionId, role, newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(step);
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(role, redirectionId, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} of {role} volume");
            }
        }

        /// <summary>
        /// Same as SetStreamVolume but for a redirection's master level, so there is no role and no
        /// ValidateAction check.
        /// </summary>
        public void SetStreamMasterVolume(ActionSource source, StreamRedirectionId redirectionId, float value)
        {
            try
            {
                lock (_lock)
                {
                    var newValue = Math.Clamp(value, 0, 1);
                    var oldValue = _volumeService.GetStreamerMasterVolume(redirectionId);
                    var step = newValue - oldValue;
                    var data = _volumeService.SetStreamerMasterVolume(redirectionId, newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(step);
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(null, redirectionId, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} of master volume");
            }
        }

        /// <summary>
        /// Relative master counterpart of AdjustStreamVolume; it also notifies unconditionally and
        /// tracks with Master as volumeId.
        /// </summary>
        public void AdjustStreamMasterVolume(ActionSource source, StreamRedirectionId redirectionId, float volumeStep)
        {
            try
            {
                lock (_lock)
                {
                    var oldValue = _volumeService.GetStreamerMasterVolume(redirectionId);
                    var newValue = Math.Clamp(oldValue + volumeStep, 0, 1);
                    var data = _volumeService.SetStreamerMasterVolume(redirectionId, newValue, needNotify: true);
                    SendVolumeDataToClient(data);

                    var direction = GetOverlayVolumeDirection(volumeStep);
                    var volumeOverlayEvent = new OverlayEvent.VolumeOverlayEvent(null, redirectionId, newValue, direction, source);
                    _overlaysService.AddOverlayEvent(volumeOverlayEvent);

                    TrackStreamEvent(VolumeAnalyticsId, redirectionId, MasterAnalyticsId, oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream master {redirectionId} volume");
            }
        }

        /// <summary>
        /// Toggle form: reads the current mute state and stores its inverse, so two calls in a row
        /// return the role to where it started.
        /// </summary>
        public void SetClassicMute(ActionSource source, DeviceRole role)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    var oldValue = _volumeService.GetClassicMute(role);
                    var newValue = !oldValue;
                    var data = _volumeService.SetClassicMute(role, newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    // Read after the mute is stored, so the overlay gets the volume the service
                    // reports at that point.
                    var volumeAfterMute = _volumeService.GetClassicVolume(role);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(role, null, newValue, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);

                    // Booleans format as True or False, so the analytics values here are those
                    // words.
                    TrackClassicEvent(MuteAnalyticsId, role.ToString(), oldValue.ToString(), newValue.ToString(), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change classic {role} mute");
            }
        }

        /// <summary>
        /// Explicit form: applies the given state even if it equals the current one, and tracks no
        /// analytics event.
        /// </summary>
        public void SetClassicMute(ActionSource source, DeviceRole role, bool value)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    var data = _volumeService.SetClassicMute(role, value, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.GetClassicVolume(role);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(role, null, value, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change classic {role} mute");
            }
        }

        /// <summary>
        /// Master toggle: reads ClassicMasterVolume afterwards for the overlay, which carries a
        /// null role and a null redirection.
        /// </summary>
        public void SetClassicMasterMute(ActionSource source)
        {
            try
            {
                lock (_lock)
                {
                    var oldValue = _volumeService.GetClassicMasterMute();
                    var newValue = !oldValue;
                    var data = _volumeService.SetClassicMasterMute(newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.ClassicMasterVolume;
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(null, null, newValue, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);

                    TrackClassicEvent(MuteAnalyticsId, MasterAnalyticsId, oldValue.ToString(), newValue.ToString(), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change classic master mute");
            }
        }

        /// <summary>
        /// Stream toggle for one role in a redirection; it is tracked with the redirection as
        /// stream_id.
        /// </summary>
        public void SetStreamMute(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    // The old state is read under the lock so a concurrent toggle cannot make both
                    // calls write the same value.
                    var oldValue = _volumeService.GetStreamingMute(redirectionId, role);
                    var newValue = !oldValue;
                    var data = _volumeService.SetStreamingMute(redirectionId, role, newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.GetStreamingVolume(redirectionId, role);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(role, redirectionId, newValue, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);

                    TrackStreamEvent(MuteAnalyticsId, redirectionId, role.ToString(), oldValue.ToString(), newValue.ToString(), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} master mute");
            }
        }

        /// <summary>
        /// Explicit stream mute: like the other value-taking setters, it sends data and an overlay
        /// but no analytics.
        /// </summary>
        public void SetStreamMute(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, bool value)
        {
            try
            {
                lock (_lock)
                {
                    if (!ValidateAction(role))
                    {
                        return;
                    }

                    var data = _volumeService.SetStreamingMute(redirectionId, role, value, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.GetStreamingVolume(redirectionId, role);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(role, redirectionId, value, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} of {role} volume");
            }
        }

        /// <summary>
        /// Toggles the master mute of one redirection; the overlay gets the master volume read
        /// after the change.
        /// </summary>
        public void SetStreamMasterMute(ActionSource source, StreamRedirectionId redirectionId)
        {
            try
            {
                lock (_lock)
                {
                    var oldValue = _volumeService.GetStreamerMasterMute(redirectionId);
                    var newValue = !oldValue;
                    var data = _volumeService.SetStreamerMasterMute(redirectionId, newValue, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.GetStreamerMasterVolume(redirectionId);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(null, redirectionId, newValue, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);

                    TrackStreamEvent(MuteAnalyticsId, redirectionId, MasterAnalyticsId, oldValue.ToString(), newValue.ToString(), source.ToActionSourceString());
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} master volume");
            }
        }

        /// <summary>
        /// Explicit master mute for a redirection, with no role check and no analytics.
        /// </summary>
        public void SetStreamMasterMute(ActionSource source, StreamRedirectionId redirectionId, bool value)
        {
            try
            {
                lock (_lock)
                {
                    var data = _volumeService.SetStreamerMasterMute(redirectionId, value, ShouldNotify(source));
                    SendVolumeDataToClient(data);

                    var volumeAfterMute = _volumeService.GetStreamerMasterVolume(redirectionId);
                    var muteOverlayEvent = new OverlayEvent.MuteOverlayEvent(null, redirectionId, value, volumeAfterMute, source);
                    _overlaysService.AddOverlayEvent(muteOverlayEvent);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning(ex, $"cannot change stream {redirectionId} master mute");
            }
        }

        /// <summary>
        /// Wraps the data returned by the volume service in a volume data event and sends it with
        /// the dictionary serializer settings. Its own catch logs any failure, so a failed send
        /// does not stop the overlay and analytics steps that follow in the caller.
        /// </summary>
        private void SendVolumeDataToClient(VolumeInfo data)
        {
            var evt = new WebSocketEvent
            {
                Event = WebSocketEvents.SonarEventVolumeData,
                Data = data
            };

            try
            {
                var message = JsonConvert.SerializeObject(evt, SerializationSettings.DictionarySerializerSettings);
                _webSocketConnectionManager.SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send volume data back to the frontend");
            }
        }

        /// <summary>
        /// Any positive step is Up, while zero and negative steps are Down, so setting a level to
        /// its current value shows as Down.
        /// </summary>
        private static OverlayVolumeDirection GetOverlayVolumeDirection(float volumeStep)
        {
            return volumeStep > 0
               ? OverlayVolumeDirection.Up
               : OverlayVolumeDirection.Down;
        }

        /// <summary>
        /// Mode is always written as Classic here, whatever the current mode. A null event source
        /// becomes an empty string, so that entry never holds null.
        /// </summary>
        private void TrackClassicEvent(string analyticId, string volumeId, string oldValue, string newValue, string eventSource)
        {
            var eventData = new Dictionary<string, string>
            {
                ["event_source"] = eventSource ?? string.Empty,
                ["mode"] = ModeId.Classic.ToString(),
                ["volumeId"] = volumeId
            };
            _analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(analyticId, oldValue, newValue, eventData));
        }

        /// <summary>
        /// Same as TrackClassicEvent but with mode Stream and the redirection id added as
        /// stream_id.
        /// </summary>
        private void TrackStreamEvent(string analyticId, StreamRedirectionId redirectionId, string volumeId, string oldValue, string newValue, string eventSource)
        {
            var eventData = new Dictionary<string, string>
            {
                ["event_source"] = eventSource ?? string.Empty,
                ["mode"] = ModeId.Stream.ToString(),
                ["stream_id"] = redirectionId.ToString(),
                ["volumeId"] = volumeId
            };
            _analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(analyticId, oldValue, newValue, eventData));
        }

        /// <summary>
        /// Refuses None and Stream roles, requires both render and capture enabled for ChatCapture
        /// and render enabled for every other role. Unlike the device change handler's check, it
        /// ignores the current mode.
        /// </summary>
        private bool ValidateAction(DeviceRole role)
        {
            return role switch
            {
                DeviceRole.None or DeviceRole.Stream => false,
                DeviceRole.ChatCapture => _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Render) && _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Capture),
                _ => _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Render),
            };
        }

        /// <summary>
        /// Every ActionSource other than Web yields false.
        /// </summary>
        private static bool ShouldNotify(ActionSource source)
        {
            return source == ActionSource.Web;
        }
    }
}
