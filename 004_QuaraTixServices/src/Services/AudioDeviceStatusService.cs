/*
 * Turns low-level audio device notifications into client updates and analytics. Register
 * subscribes two handlers to the interop service's DeviceStateEvent and DefaultDeviceEvent, and
 * Unregister removes them. Each handler looks up the full device through the information service
 * and serializes it with an event name to all WebSocket clients. It then records an analytics
 * event. The default-device path keeps per-flow, per-slot memory in _lastUpdatedRoles, so it can
 * still report the role that was replaced when a slot moves to a device without a role. All
 * exceptions are caught and logged so they never escape to the code raising the events.
 */
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Models;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Services
{
    public class AudioDeviceStatusService : IAudioDeviceStatusService
    {
        /// <summary>
        /// Event names written into WebSocketEvent.Event. Clients tell a state change apart from a
        /// default-device change by this string alone.
        /// </summary>
        private const string SonarEventDeviceStatusUpdate = "SONAR_EVENT_DEVICE_STATUS_UPDATE";
        private const string SonarEventDeviceDefaultUpdate = "SONAR_EVENT_DEVICE_DEFAULT_UPDATE";

        private readonly IAudioDevicesInteropService _audioDeviceInteropService;
        private readonly IAudioDevicesInformationService _audioDeviceInformationService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IAnalyticsService _analyticsService;
        private readonly ILogger _logger;

        /// <summary>
        /// For each data flow and default-role slot, holds the role of the last device with a role
        /// that became default there. Every slot starts at NONE. Only RENDER and CAPTURE are keyed,
        /// so a device whose DataFlow or DefaultRole falls outside these keys makes the lookup
        /// throw KeyNotFoundException. TrackVadDefaultDeviceChangeEvent catches that and logs it at
        /// debug level.
        /// </summary>
        private readonly Dictionary<DeviceDataFlow, Dictionary<DeviceDefaultRoles, DeviceRole>> _lastUpdatedRoles = new()
        {
            {
                DeviceDataFlow.RENDER,
                new Dictionary<DeviceDefaultRoles, DeviceRole>
                {
                    { DeviceDefaultRoles.DEFAULT, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_COMMUNICATIONS, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_MULTIMEDIA, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_VOICE, DeviceRole.NONE },
                }
            },
            {
                DeviceDataFlow.CAPTURE,
                new Dictionary<DeviceDefaultRoles, DeviceRole>
                {
                    { DeviceDefaultRoles.DEFAULT, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_COMMUNICATIONS, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_MULTIMEDIA, DeviceRole.NONE },
                    { DeviceDefaultRoles.DEFAULT_VOICE, DeviceRole.NONE },
                }
            },
        };

        /// <summary>
        /// Every dependency is required. A null argument fails construction immediately rather than
        /// failing later inside an event handler.
        /// </summary>
        public AudioDeviceStatusService(IAudioDevicesInteropService audioDeviceInteropService,
            IWebSocketConnectionManager webSocketConnectionManager,
            IAnalyticsService analyticsService,
            IAudioDevicesInformationService audioDeviceInformationService,
            ILogger logger)
        {
            this._audioDeviceInteropService = audioDeviceInteropService ??
                                              throw new ArgumentNullException(nameof(audioDeviceInteropService));
            this._audioDeviceInformationService = audioDeviceInformationService ??
                                                  throw new ArgumentNullException(
                                                      nameof(audioDeviceInformationService));
            this._webSocketConnectionManager = webSocketConnectionManager ??
                                               throw new ArgumentNullException(nameof(webSocketConnectionManager));
            this._analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Each call adds one more subscription to each event. Calling Register twice without
        /// Unregister would run every handler twice per notification.
        /// </summary>
        public void Register()
        {
            using (_logger.TimeAnalysis())
            {
                _audioDeviceInteropService.DeviceStateEvent += OnDeviceStateEvent;
                _audioDeviceInteropService.DefaultDeviceEvent += OnDefaultDeviceEvent;
            }
        }

        /// <summary>
        /// Removes the same delegates Register added. After this, no client messages or analytics
        /// come from device events.
        /// </summary>
        public void Unregister()
        {
            using (_logger.TimeAnalysis())
            {
                _audioDeviceInteropService.DeviceStateEvent -= OnDeviceStateEvent;
                _audioDeviceInteropService.DefaultDeviceEvent -= OnDefaultDeviceEvent;
            }
        }

        /// <summary>
        /// Resolves e.DeviceID to a full AudioDevice. An unknown ID, where the lookup returns null,
        /// is ignored. The client update goes out before analytics, so an analytics failure cannot
        /// suppress it. A blank ID is rejected with an exception by
        /// AudioDevicesInformationService.GetAudioDevice and ends up in the catch.
        /// </summary>
        public void OnDeviceStateEvent(object sender, DeviceStateEventArgs e)
        {
            using (_logger.TimeAnalysis())
            {
                try
                {
                    var audioDevice = _audioDeviceInformationService.GetAudioDevice(e.DeviceID);
                    if (audioDevice != null)
                    {
                        SendDeviceStatusUpdateToClient(audioDevice, SonarEventDeviceStatusUpdate);
                        TrackVadStateChangeEvent(audioDevice);
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, "Unable to handle OnDeviceStateEvent");
                }
            }
        }

        /// <summary>
        /// Same flow as OnDeviceStateEvent but with the default-update event name. The analytics
        /// call here also updates the shared _lastUpdatedRoles table.
        /// </summary>
        public void OnDefaultDeviceEvent(object sender, DefaultDeviceEventArgs e)
        {
            using (_logger.TimeAnalysis())
            {
                try
                {
                    var audioDevice = _audioDeviceInformationService.GetAudioDevice(e.DeviceID);
                    if (audioDevice != null)
                    {
                        this.SendDeviceStatusUpdateToClient(audioDevice, SonarEventDeviceDefaultUpdate);
                        TrackVadDefaultDeviceChangeEvent(audioDevice);
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, "Unable to handle OnDefaultDeviceEvent");
                }
            }
        }

        /// <summary>
        /// Analytics errors are logged only at debug level. The client has already been notified by
        /// this point, so nothing further depends on this call.
        /// </summary>
        private void TrackVadStateChangeEvent(AudioDevice device)
        {
            try
            {
                var analyticsEvent = VadStateChangeEvent(device);
                if (analyticsEvent != null)
                {
                    _analyticsService.Track(analyticsEvent);
                }
            }
            catch (Exception exc)
            {
                _logger.Debug(exc, $"Cannot send state changed analytics for {device.ID}");   
            }
        }

        /// <summary>
        /// Any exception, including a missing key in _lastUpdatedRoles, is contained here and does
        /// not reach the event handler's error log.
        /// </summary>
        private void TrackVadDefaultDeviceChangeEvent(AudioDevice device)
        {
            try
            {
                if (device != null)
                {
                    var analyticsEvent = VadDefaultDeviceChangeEvent(device);
                    if (analyticsEvent != null)
                    {
                        _analyticsService.Track(analyticsEvent);
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Debug(exc, $"Cannot send default device analytics for {device.ID}");
            }
        }

        /// <summary>
        /// Only devices with a role (Role other than NONE) produce a state-change event. All others
        /// return null, which the caller skips.
        /// </summary>
        private static AnalyticsEvent VadStateChangeEvent(AudioDevice device)
        {
            if (device.Role != DeviceRole.NONE)
            {
                return AnalyticsEvent.CreateVadStateChangeEvent(device); 
            }
            return null;
        }

        /// <summary>
        /// Example: a MIC-role device becomes default in the CAPTURE/DEFAULT_COMMUNICATIONS slot.
        /// MIC is stored, and an event is built from (MIC, CAPTURE, DEFAULT_COMMUNICATIONS). Later
        /// a device with role NONE becomes default in that slot. The stored MIC is reported as the
        /// previous role and the slot resets to NONE. A further NONE device there finds NONE stored
        /// and returns null.
        /// </summary>
        private AnalyticsEvent VadDefaultDeviceChangeEvent(AudioDevice device)
        {
            if (device.Role != DeviceRole.NONE)
            {
                _lastUpdatedRoles[device.DataFlow][device.DefaultRole] = device.Role;
                return AnalyticsEvent.CreateVadDefaultedEvent(device.Role, device.DataFlow, device.DefaultRole);
            }
            else if (_lastUpdatedRoles[device.DataFlow][device.DefaultRole] != DeviceRole.NONE)
            {
                var previousRole = _lastUpdatedRoles[device.DataFlow][device.DefaultRole];
                _lastUpdatedRoles[device.DataFlow][device.DefaultRole] = device.Role;
                // Uses the four-argument factory overload, passing DEFAULT explicitly and the
                // actual slot as the last argument.
                return AnalyticsEvent.CreateVadDefaultedEvent(previousRole, device.DataFlow, DeviceDefaultRoles.DEFAULT, device.DefaultRole);
            }

            return null;
        }

        /// <summary>
        /// Serialization happens inside the try together with the send. Both a serialization error
        /// and a send error are logged under the event name instead of propagating.
        /// </summary>
        private void SendDeviceStatusUpdateToClient(AudioDevice device, string sonarEvent)
        {

            var webSocketEvent = new WebSocketEvent
            {
                Event = sonarEvent,
                Data = device
            };
            try
            {
                var jsonObject = JsonConvert.SerializeObject(webSocketEvent);
                _webSocketConnectionManager.SendMessage(jsonObject);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, $"Cannot send {sonarEvent}");
            }
        }
    }
}
