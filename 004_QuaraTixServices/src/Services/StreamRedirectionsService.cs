/*
 * Manages audio stream redirections from role-tagged devices to user-chosen target devices, and
 * keeps listeners informed. Chat render and chat capture redirections are configured and started
 * through the stream-processing interop service. A Game redirection is only recorded through the
 * redirection information service, as APO state and a target ID. StartRedirections starts both
 * chat redirections from the stored targets and subscribes to device state and routing error
 * events; StopRedirections removes those subscriptions before stopping both chat redirections.
 * Target changes, device state events and routing errors are reported through the
 * StreamRedirectionDeviceChanged and StreamRedirectionError events and through a status-update
 * message sent by the web socket connection manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;
using Newtonsoft.Json;

namespace QuaraTix.Services.Services
{
    public class StreamRedirectionsService : IStreamRedirectionsService
    {
        /// <summary>
        /// Setting keys that analytics receives as the changed setting name;
        /// GetAnalyticsStringForDevice picks one per device role.
        /// </summary>
        private const string APO_REDIRECT_DEVICE_SETTING_GAME = "apoRedirectAudioDeviceGame";
        private const string APO_REDIRECT_DEVICE_SETTING_CHAT_RENDER = "apoRedirectAudioDeviceChatRender";
        private const string APO_REDIRECT_DEVICE_SETTING_CHAT_CAPTURE = "apoRedirectAudioDeviceChatCapture";

        private readonly IAnalyticsService _analyticsService;
        private readonly IAudioStreamProcessingInteropService _audioStreamProcessingInteropService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IRedirectionInformationService _redirectionInformationService;
        private readonly IAudioDeviceNotificationService _audioDeviceNotificationService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Backing delegate for the StreamRedirectionDeviceChanged event. The custom add accessor
        /// needs it so it can replay the current setup to each new subscriber, and
        /// SetRedirectionDevice and the device-state handling invoke it directly.
        /// </summary>
        private EventHandler<RedirectionDeviceEventArgs> _streamRedirectionDeviceChanged;
        /// <summary>
        /// Raised from a background task after a routing error has stopped its redirection, so
        /// handlers do not run on the interop's calling thread.
        /// </summary>
        public event EventHandler<RedirectionErrorEventArgs> StreamRedirectionError;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public StreamRedirectionsService(IAudioDevicesInformationService audioDevicesInformationService,
                                        IRedirectionInformationService redirectionInformationService,
                                        IAnalyticsService analyticsService,
                                        IAudioDeviceNotificationService audioDeviceNotificationService,
                                        IAudioStreamProcessingInteropService audioStreamProcessingInteropService,
                                        ILogger logger,
                                        IWebSocketConnectionManager webSocketConnectionManager)
        {
            _audioDevicesInformationService = audioDevicesInformationService
                                                ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _analyticsService = analyticsService
                                ?? throw new ArgumentNullException(nameof(analyticsService));
            _audioStreamProcessingInteropService = audioStreamProcessingInteropService
                                                    ?? throw new ArgumentNullException(nameof(audioStreamProcessingInteropService));
            _redirectionInformationService = redirectionInformationService
                                                ?? throw new ArgumentNullException(nameof(redirectionInformationService));
            _logger = logger
                        ?? throw new ArgumentNullException(nameof(logger));
            _audioDeviceNotificationService = audioDeviceNotificationService
                                                ?? throw new ArgumentNullException(nameof(audioDeviceNotificationService));
            _webSocketConnectionManager = webSocketConnectionManager
                                            ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        }

        /// <summary>
        /// Starts both chat redirections from their stored targets, then subscribes to events.
        /// StartRedirection returns false rather than throwing when its devices are inactive, so
        /// the subscriptions are still made and a later device activation can start the
        /// redirection.
        /// </summary>
        public void StartRedirections()
        {
            StartRedirection(DeviceRole.ChatRender);
            StartRedirection(DeviceRole.ChatCapture);
            _audioDeviceNotificationService.DeviceStateEvent += UpdateRedirectionsAfterDeviceStateEvent;
            _audioStreamProcessingInteropService.RoutingErrorEvent += OnRedirectionErrors;
        }

        /// <summary>
        /// Unsubscribes first, so no device or error event restarts or reports a redirection while
        /// both chat redirections are being stopped. The Game redirection is not touched here.
        /// </summary>
        public void StopRedirections()
        {
            _audioDeviceNotificationService.DeviceStateEvent -= UpdateRedirectionsAfterDeviceStateEvent;
            _audioStreamProcessingInteropService.RoutingErrorEvent -= OnRedirectionErrors;
            _audioStreamProcessingInteropService.Stop(Redirection.ChatRender);
            _audioStreamProcessingInteropService.Stop(Redirection.ChatCapture);
        }

        /// <summary>
        /// Validates a role-tagged device and an optional target, applies the redirection for the
        /// device's role and notifies StreamRedirectionDeviceChanged subscribers. An empty
        /// streamRedirectionDeviceId skips target validation and applying, so only a notification
        /// with the device's current StreamRedirectionDevice is sent. Every rejection is an
        /// ArgumentException thrown before any redirection state changes.
        /// </summary>
        public AudioDevice SetRedirectionDevice(string id, string streamRedirectionDeviceId)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Can't be null or empty", nameof(id));
            }

            // The source must be among the active devices returned with the first flag set; an
            // unknown or inactive ID throws.
            AudioDevice audioDevice = _audioDevicesInformationService.GetAudioDevices(null, State.Active, true, false)
                                                                .FirstOrDefault(x => x.ID == id) 
                                        ?? throw new ArgumentException($"{id} cannot redirect streams", nameof(id));

            if (!String.IsNullOrEmpty(streamRedirectionDeviceId))
            {
                AudioDevice redirectionAudioDevice = null;

                // The list is kept because UseApoRedirection searches it for the friendly name of
                // the previous Game target.
                List<AudioDevice> audioDevices = _audioDevicesInformationService.GetAudioDevices(null, State.Active, false, true);
                redirectionAudioDevice = audioDevices.FirstOrDefault(x => x.ID == streamRedirectionDeviceId) 
                                            ?? throw new ArgumentException($"{streamRedirectionDeviceId} cannot redirect streams to", nameof(streamRedirectionDeviceId));

                // We don't want to redirect sounds to a device that require fw update
                if (redirectionAudioDevice.FWUpdateRequired)
                {
                    throw new ArgumentException($"Redirection target device require a firmware update ({redirectionAudioDevice.FriendlyName}: {redirectionAudioDevice.DataFlow})", nameof(streamRedirectionDeviceId));
                }

                // target device data flow must be the same, except for a Chat Capture redirection
                if (audioDevice.Role != DeviceRole.ChatCapture)
                {
                    // Example: a Game render device with a render target passes, but the same
                    // device with a capture target throws.
                    if (redirectionAudioDevice.DataFlow != audioDevice.DataFlow)
                    {
                        throw new ArgumentException($"{audioDevice.ID} ({audioDevice.FriendlyName}) of type {audioDevice.DataFlow} cannot redirect streams to a device of a different type. ({redirectionAudioDevice.FriendlyName}: {redirectionAudioDevice.DataFlow})", nameof(streamRedirectionDeviceId));
                    }
                }
                // Redirecting Chat Capture must redirect to a capture device
                else
                {
                    if (redirectionAudioDevice.DataFlow != DeviceDataFlow.Capture)
                    {
                        throw new ArgumentException($"{audioDevice.ID} ({audioDevice.FriendlyName}) cannot redirect streams to a device of a render type. ({redirectionAudioDevice.FriendlyName})", nameof(streamRedirectionDeviceId));
                    }
                }

                // Game is only recorded as APO state, while both chat roles are configured and
                // started through the interop service.
                switch (audioDevice.Role)
                {
                    case DeviceRole.Game:
                        UseApoRedirection(audioDevices, audioDevice, redirectionAudioDevice);
                        break;
                    case DeviceRole.ChatRender:
                        UseDnnLibraryRedirection(audioDevice, redirectionAudioDevice);
                        break;
                    case DeviceRole.ChatCapture:
                        UseDnnLibraryRedirection(audioDevice, redirectionAudioDevice);
                        break;
                    default:
                        throw new ArgumentException($"{audioDevice.ID} ({audioDevice.FriendlyName}) unknown role", nameof(id));
                }
            }

            // A handler exception is logged rather than thrown, so a failing subscriber cannot
            // turn an already applied redirection into a failed call.
            try
            {
                _streamRedirectionDeviceChanged?.Invoke(this, GetStreamRedirectionChangedEventArgs(audioDevice));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "notification handler error trapped during stream redirection changed event, check exception message");
            }

            return audioDevice;
        }

        public event EventHandler<RedirectionDeviceEventArgs> StreamRedirectionDeviceChanged
        {
            add
            {
                // Subscribing replays the current setup to the new handler only. It sends one
                // event per active role-tagged render or capture device that has a
                // StreamRedirectionDevice, and devices without a target are not reported.
                _streamRedirectionDeviceChanged += value;

                // Notify new client about stream redirection device setup
                if(value != null)
                {
                    List<AudioDevice> devices = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, State.Active, true, false);
                    devices.AddRange(_audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, State.Active, true, false));

                    foreach (AudioDevice device in devices)
                    {
                        if (device.StreamRedirectionDevice != null)
                        {
                            // Each replayed call is guarded separately, so one failing
                            // notification does not stop the others; the subscription itself is
                            // already in place.
                            try
                            {
                                value(this, GetStreamRedirectionChangedEventArgs(device));
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Cannot notify the new redirection setting client.");
                            }
                        }
                    }
                }
            }
            remove
            {
                _streamRedirectionDeviceChanged -= value;
            }
        }

        /// <summary>
        /// Handles routing errors from the interop service. It logs them, then stops the failed
        /// redirection and notifies the front end and StreamRedirectionError subscribers on a
        /// background task.
        /// </summary>
        public void OnRedirectionErrors(object sender, RoutingErrorEventArgs e)
        {
            if(e == null)
            {
                _logger.Error("Unkown Redirection error with null eventArgs");
                return;
            }

            // The code is formatted as eight hex digits, for example 0x88890004, in the message of
            // the logged exception.
            var interopException = new InteropRedirectionException(
                    $"Redirection {e.Redirection} fails with error code 0x{e.ErrorCode:X8}, stop it now. Details: {e.Message}");

            // unchecked is needed because the hex literal exceeds int.MaxValue; it becomes a
            // negative int, which can then be compared with ErrorCode.
            const int DEVICE_INVALIDATED_CODE = unchecked((int)0x88890004);

            // Only this code is logged as a warning; any other code is logged as an error.
            if (e.ErrorCode == DEVICE_INVALIDATED_CODE)
            {
                _logger.Warning(interopException, "Redirection error");
            }
            else
            {
                _logger.Error(interopException, "Redirection error");
            }

            // Notify UI about redirection errors
            // Call in a new task for not blocking the interop
            Task.Run(() =>
            {
                try
                {
                    // The redirection is stopped before the status update, so the front end sees
                    // it already disabled. For subscribers, the raw error code is cast directly to
                    // RoutingError.
                    _audioStreamProcessingInteropService.Stop(e.Redirection);
                    // Inform client about redirection disabled   
                    this.SendDeviceStatusUpdateToClient();                
                    StreamRedirectionError?.Invoke(this, new RedirectionErrorEventArgs(e.Redirection, (RoutingError)e.ErrorCode));
                }
                catch (Exception exception)
                {
                    // Nothing awaits this task, so any failure in it is only logged.
                    _logger.Error(exception, $"Unable to handle redirection {e.Redirection} error");
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Applies the stored target for a chat role and starts its processing. This happens only
        /// when both the stored target and the first active render device with that role are
        /// active; otherwise it logs and returns false. For ChatRender the role's render device is
        /// the input and the target is the output, and for ChatCapture SetChatCaptureRedirection
        /// swaps them. Any other role, Game included, throws ArgumentException once the devices are
        /// active.
        /// </summary>
        public bool StartRedirection(DeviceRole role)
        {
            string vadID = _redirectionInformationService.GetRedirectionDeviceId(role);
            string vadRenderID = this.GetVadID(role, State.Active);

            if (AreRedirectionDevicesActive(vadID, vadRenderID))
            {
                switch (role)
                {
                    case DeviceRole.ChatRender:
                        SetRedirectionDevices(role, vadRenderID, vadID);
                        break;
                    case DeviceRole.ChatCapture:
                        SetChatCaptureRedirection(role, vadRenderID, vadID);
                        break;
                    default:
                        throw new ArgumentException($"Unable to start {role} redirection", nameof(role));
                }

                StartStreamProcessingRedirection(role);
                return true;
            }

            _logger.Information($"Unable to start the {role} redirection, redirection devices are not active");
            return false;
        }

        /// <summary>
        /// Returns the ID of the first device with the given role in the given state and data flow,
        /// or null when none matches; the data flow defaults to Render.
        /// </summary>
        private string GetVadID(DeviceRole role, State state, DeviceDataFlow dataFlow = DeviceDataFlow.Render)
        {
            return _audioDevicesInformationService.GetAudioDevices(dataFlow, state, true, false)
                                .FirstOrDefault(audioDevice => audioDevice.Role == role)?.ID;
        }
        /// <summary>
        /// Records a Game redirection without starting any stream processing. APO state is set on
        /// whenever the target ID is non-empty, and the target ID is stored, with null stored as an
        /// empty string.
        /// </summary>
        private void UseApoRedirection(List<AudioDevice> audioDevices, AudioDevice audioDevice, AudioDevice redirectionAudioDevice)
        {
            string currentRedirectionDeviceId = _redirectionInformationService.GetRedirectionDeviceId(audioDevice.Role);
            string currentRedirectionDevice = String.Empty;

            if (!String.IsNullOrEmpty(currentRedirectionDeviceId))
            {
                // The previous target's friendly name is looked up in the current active target
                // list, so a previous target that is no longer listed is reported to analytics as
                // an empty string.
                currentRedirectionDevice = audioDevices.FirstOrDefault(x => x.ID == currentRedirectionDeviceId)?.FriendlyName ?? String.Empty;
            }

            _redirectionInformationService.SetApoRedirectionState(audioDevice.Role, !String.IsNullOrEmpty(redirectionAudioDevice.ID));
            _redirectionInformationService.SetRedirectionDeviceId(audioDevice.Role, redirectionAudioDevice.ID ?? String.Empty);
            audioDevice.StreamRedirectionDevice = redirectionAudioDevice;

            SendDeviceStatusUpdateToClient();

            _analyticsService.Track(AnalyticsEvent.CreateVadSettingsChangeEvent("Game",
                GetAnalyticsStringForDevice(audioDevice),
                currentRedirectionDevice,
                redirectionAudioDevice.FriendlyName));
        }
        /// <summary>
        /// Configures and starts a chat redirection first, and only afterwards records the new
        /// target on the device object and in the redirection information service. So an exception
        /// other than UnauthorizedAccessException leaves the stored target unchanged. An
        /// UnauthorizedAccessException is logged inside the helpers, and the target is still
        /// stored.
        /// </summary>
        private void UseDnnLibraryRedirection(AudioDevice vad, AudioDevice redirectionAudioDevice)
        {
            // Read before the new name is stored, so analytics receives the previous target name.
            string currentRedirectionDeviceFriendlyName = _redirectionInformationService.GetDnnRedirectionDeviceFriendlyName(vad.Role);

            string analyticsString;

            switch (vad.Role)
            {
                 case DeviceRole.ChatRender:
                    // The role-tagged device is the input and the target is the output;
                    // ChatCapture reverses this order and adds a monitored device.
                    SetRedirectionDevices(vad.Role, vad.ID, redirectionAudioDevice.ID);
                    analyticsString = "ChatRender";
                    break;
                case DeviceRole.ChatCapture:
                    SetChatCaptureRedirection(vad.Role, vad.ID, redirectionAudioDevice.ID);
                    analyticsString = "ChatCapture";
                break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vad), vad, "Unhandled device role used for dnn library redirection device");
            }

            StartStreamProcessingRedirection(vad.Role);

            vad.StreamRedirectionDevice = redirectionAudioDevice;
            _redirectionInformationService.SetRedirectionDeviceId(vad.Role, redirectionAudioDevice.ID);
            _redirectionInformationService.SetDnnRedirectionDeviceFriendlyName(vad.Role, redirectionAudioDevice.FriendlyName);

            _analyticsService.Track(AnalyticsEvent.CreateVadSettingsChangeEvent(
                analyticsString, 
                GetAnalyticsStringForDevice(vad), 
                currentRedirectionDeviceFriendlyName,
                redirectionAudioDevice.FriendlyName));
        }

        /// <summary>
        /// Builds the capture-side setup: realDeviceId becomes the input, vadId the output, and the
        /// first active capture-flow device with the same role the monitored device. When no such
        /// capture device exists, it throws ArgumentException before the interop service is
        /// touched.
        /// </summary>
        private void SetChatCaptureRedirection(DeviceRole role, string vadId, string realDeviceId)
        {
            string monitoredVADId = GetVadID(role, State.Active, DeviceDataFlow.Capture);
            if (String.IsNullOrEmpty(monitoredVADId))
            {
                throw new ArgumentException($"Unable to get the VAD with the role {role} for chat capture redirection", nameof(role));
            }
            SetRedirectionDevices(role, realDeviceId, vadId, monitoredVADId);
        }

        /// <summary>
        /// Maps a role to its analytics setting key; an unknown role throws ArgumentException.
        /// </summary>
        private static string GetAnalyticsStringForDevice(AudioDevice audioDevice)
        {
            switch (audioDevice.Role)
            {
                case DeviceRole.Game:
                    return APO_REDIRECT_DEVICE_SETTING_GAME;
                case DeviceRole.ChatRender:
                    return APO_REDIRECT_DEVICE_SETTING_CHAT_RENDER;
                case DeviceRole.ChatCapture:
                    return APO_REDIRECT_DEVICE_SETTING_CHAT_CAPTURE;
                default:
                    throw new ArgumentException($"{audioDevice.ID} ({audioDevice.FriendlyName}) unknown role", nameof(audioDevice));
            }
        }

        private static RedirectionDeviceEventArgs GetStreamRedirectionChangedEventArgs(AudioDevice vadDevice)
        {
            if(vadDevice == null)
            {
                throw new ArgumentNullException(nameof(vadDevice), "Can't be null");
            }

            // A device without a redirection target produces event args with a null Id.
            return GetStreamRedirectionChangedEventArgs(vadDevice.Role, vadDevice.StreamRedirectionDevice?.ID);
        }

        private static RedirectionDeviceEventArgs GetStreamRedirectionChangedEventArgs(DeviceRole vadRole, string targetDeviceId)
        {
            return new RedirectionDeviceEventArgs()
            {
                Id = targetDeviceId,
                Role = vadRole
            };
        }

        // Called by the interop notifying us: errors are trapped here so they never reach the interop side
        private void UpdateRedirectionsAfterDeviceStateEvent(object sender, DeviceStateEventArgs e)
        {
            // Null event args are ignored.
            if(e != null)
            {
                try
                {
                    // Every DeviceRole value is checked, Game included. The try sits outside the
                    // loop, so an exception for one role skips the roles after it.
                    foreach (DeviceRole deviceRole in Enum.GetValues(typeof(DeviceRole)))
                    {
                        UpdateRedirectionAfterDeviceStateEvent(e, deviceRole);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "There was an error raised on updating the redirection after a device event");
                }
            }
        }

        /// <summary>
        /// Reacts only when the changed device is the role's stored target or the role's first
        /// render device. Searching State.All lets that render device be found even after it became
        /// inactive.
        /// </summary>
        private void UpdateRedirectionAfterDeviceStateEvent(DeviceStateEventArgs eventArgs, DeviceRole role)
        {
            string vadID = _redirectionInformationService.GetRedirectionDeviceId(role);
            string vadRenderID = this.GetVadID(role, State.All);

            if (eventArgs.DeviceID == vadID || eventArgs.DeviceID == vadRenderID)
            {
                // Game has no stream processing to restart, so for Game only the notification
                // below is sent.
                if (role != DeviceRole.Game)
                {
                    // We consider the renderer to be the dominating device for the redirection
                    if (eventArgs.State == State.Active && AreRedirectionDevicesActive(vadID, vadRenderID))
                    {
                        // Only processing is restarted here; the input and output devices are not
                        // set again.
                        StartStreamProcessingRedirection(role);
                    }
                }

                try
                {
                    // The stored target device ID is reported when the device became active, and
                    // null for any other state.
                    _streamRedirectionDeviceChanged?.Invoke(this, GetStreamRedirectionChangedEventArgs(role, eventArgs.State == State.Active ? vadID : null));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Unable to send redirection changed event after device event");
                }
            }
        }

        /// <summary>
        /// True only when both IDs are found among active render and capture devices; an ID that is
        /// not found gives false.
        /// </summary>
        private bool AreRedirectionDevicesActive(string realDeviceID, string vadID)
        {
            List<AudioDevice> activeDevices = GetAudioDeviceList(State.Active);
            AudioDevice vadDevice = activeDevices.FirstOrDefault(audioDevice => audioDevice.ID == realDeviceID);
            AudioDevice vadRenderDevice = activeDevices.FirstOrDefault(audioDevice => audioDevice.ID == vadID);

            return vadDevice != null && vadRenderDevice != null;
        }

        /// <summary>
        /// Returns render devices followed by capture devices in the given state, both requested
        /// with the two flags cleared.
        /// </summary>
        private List<AudioDevice> GetAudioDeviceList(State state = State.All)
        {
            var audioDevices = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, state, false, false);
            audioDevices.AddRange(_audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, state, false, false));
            return audioDevices;
        }

        /// <summary>
        /// Resolves the interop redirection for the role, then sets the input, the output and, if
        /// given, the monitored device, in that order. An UnauthorizedAccessException stops at the
        /// failing step and is only logged, which leaves later settings unset; other exceptions
        /// reach the caller.
        /// </summary>
        private void SetRedirectionDevices(DeviceRole role, string inputDevice, string outputDevice, string monitoredDevice = null)
        {
            try
            {
                Redirection redirection = _audioStreamProcessingInteropService.GetRedirectionForRole(role);

                _audioStreamProcessingInteropService.SetInputDevice(redirection, inputDevice);
                _audioStreamProcessingInteropService.SetOutputDevice(redirection, outputDevice);
                if (!string.IsNullOrEmpty(monitoredDevice))
                {
                    _audioStreamProcessingInteropService.SetMonitoredDevice(redirection, monitoredDevice);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Warning(ex, $"Unable to start the {role} redirection with a unauthorized exception");
            }
        }

        /// <summary>
        /// Starts the role's redirection and then informs the front end. When Start throws
        /// UnauthorizedAccessException, a warning is logged and no status update is sent.
        /// </summary>
        private void StartStreamProcessingRedirection(DeviceRole role)
        {
            try
            {
                _audioStreamProcessingInteropService.Start(_audioStreamProcessingInteropService.GetRedirectionForRole(role));
                this.SendDeviceStatusUpdateToClient();
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Warning(ex, $"Unable to start the {role} redirection with a unauthorized exception");
            }            
        }

        /// <summary>
        /// Sends a web socket event that carries only the redirection status-update event name.
        /// Serialization or send failures are logged and never reach the caller.
        /// </summary>
        private void SendDeviceStatusUpdateToClient()
        {
            WebSocketEvent socketEvent = new WebSocketEvent()
            {
                Event = Constants.WebSocketEvents.SONAR_EVENT_REDIRECTION_STATUS_UPDATE
            };

            try
            {
                string requestBody = JsonConvert.SerializeObject(socketEvent);
                _webSocketConnectionManager.SendMessage(requestBody);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send device status event to the frontend");
            }
        }
    }
}
