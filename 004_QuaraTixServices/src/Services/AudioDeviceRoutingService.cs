/*
 * Routes a process's audio to a chosen default device through an interop service, and reports
 * audio-session changes to the frontend as JSON websocket events. The constructor subscribes to
 * session opened and closed events, and each one forwards a single session for its device.
 * SetDefaultAudioEndpoint starts a routing watcher, switches the endpoint, counts the routing in
 * the repository, and after a one-second delay pushes refreshed session lists for the affected
 * devices. When a watcher reports failure, the process is stored as a routing error and its active
 * sessions are flagged and re-sent. Every session list sent is filtered against the repository's
 * excluded processes and tagged with IsRoutingErrorProne.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.AudioDeviceRouting;
using QuaraTix.Services.AudioDeviceRouting.RoutingWatcher;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;

namespace QuaraTix.Services.Services
{
    public class AudioDeviceRoutingService : IAudioDeviceRoutingService
    {
        /// <summary>
        /// These three names become WebSocketEvent.Event values, which tell the frontend which kind
        /// of session payload it is receiving.
        /// </summary>
        private const string SonarEventAudioSessionOpenedData = "SONAR_EVENT_AUDIO_SESSION_OPENED_DATA";
        private const string SonarEventAudioSessionClosedData = "SONAR_EVENT_AUDIO_SESSION_CLOSED_DATA";
        private const string SonarEventRoutingData = "SONAR_EVENT_ROUTING_DATA";

        private static readonly TimeSpan _routingNotificationDelay = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Passed to the watcher factory as the duration for each routing watcher.
        /// </summary>
        private static readonly TimeSpan _defaultDuration = TimeSpan.FromMilliseconds(500);

        private readonly IAudioSessionService _audioSessionService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IAudioDeviceRoutingInteropService _audioDeviceRoutingInteropService;
        private readonly IAudioDeviceRoutingRepository _audioDeviceRoutingRepository;
        private readonly ILogger _logger;
        private readonly IRoutingWatcherFactory _routingErrorWatcherFactory;

        /// <summary>
        /// Holds each watcher from its creation until its AudioSessionRouted event, so a pending
        /// watcher stays referenced.
        /// </summary>
        private readonly List<IRoutingWatcher> _routingWatchers = new();

        public AudioDeviceRoutingService(
            IAudioSessionService audioSessionService,
            IWebSocketConnectionManager webSocketConnectionManager,
            IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDeviceRoutingInteropService audioDeviceRoutingInteropService,
            IAudioDeviceRoutingRepository audioDeviceRoutingRepository,
            ILogger logger,
            IRoutingWatcherFactory routingErrorWatcherFactory)
        {
            _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDeviceRoutingInteropService = audioDeviceRoutingInteropService ?? throw new ArgumentNullException(nameof(audioDeviceRoutingInteropService));
            _audioDeviceRoutingRepository = audioDeviceRoutingRepository ?? throw new ArgumentNullException(nameof(audioDeviceRoutingRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _routingErrorWatcherFactory = routingErrorWatcherFactory ?? throw new ArgumentNullException(nameof(routingErrorWatcherFactory));

            _audioSessionService.SessionOpened += OnSessionOpened;
            _audioSessionService.SessionClosed += OnSessionClosed;
        }

        /// <summary>
        /// Produces one entry for each device the session service reports. A device whose sessions
        /// are all excluded still appears, with an empty list.
        /// </summary>
        public IEnumerable<DeviceAudioSessions> GetDevicesApplications()
        {
            var audioSessionsPerDevice = _audioSessionService.GetDevicesAudioSessions();
            var result = new List<DeviceAudioSessions>();

            foreach (var (device, audioSessions) in audioSessionsPerDevice)
            {
                result.Add(
                    new DeviceAudioSessions(
                        device.ID,
                        device.Role,
                        device.DataFlow,
                        GetFilteredAudioSessions(audioSessions)));
            }

            return result;
        }

        public string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow)
        {
            return _audioDeviceRoutingInteropService.GetDefaultAudioEndpoint(processId, deviceDataFlow);
        }

        public void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow, string targetDeviceId)
        {
            // We have to get the device ID from the audioSessionService because the process we want to change might
            // have multi-streams and we don't want to miss any
            var processDeviceIds = _audioSessionService.GetProcessDeviceIds((int)processId).ToList();
            // An unknown target ends the call here, before any routing, usage count or
            // notification.
            var targetDevice = _audioDevicesInformationService.GetAudioDevice(targetDeviceId);
            if (targetDevice == null)
            {
                _logger.Warning($"Default device not set: {targetDeviceId} not found.");
                return;
            }

            // True when the target's data flow equals the requested one. For example, a capture
            // device given for a render request yields false: no routing and no usage increment
            // happen, and the later notification skips the target because its flow does not match.
            var isSameDevice = targetDevice.DataFlow == deviceDataFlow;

            // Routing needs at least one current device for the process. The watcher tracks only
            // the first one, and it is subscribed and stored before the switch, so an event raised
            // by the switch itself reaches OnAudioSessionRouted.
            if (processDeviceIds.Count > 0 && isSameDevice)
            {
                var routingErrorWatcher = _routingErrorWatcherFactory.CreateWatcher(
                    (int)processId,
                    processDeviceIds.First(),
                    targetDeviceId,
                    _defaultDuration);

                routingErrorWatcher.AudioSessionRouted += OnAudioSessionRouted;
                _routingWatchers.Add(routingErrorWatcher);

                _audioDeviceRoutingInteropService.SetDefaultAudioEndpoint(processId, deviceDataFlow, targetDeviceId);
            }

            var audioDevicesForNotifications = new List<AudioDevice>();
            try
            {
                // Gather list of audio device to notify of the processes default endpoint change
                foreach (var processDeviceId in processDeviceIds)
                {
                    var routedDevice = _audioDevicesInformationService.GetAudioDevice(processDeviceId);
                    if (routedDevice != null)
                    {
                        audioDevicesForNotifications.Add(routedDevice);
                    }
                }

                // Once a routing was requested and at least one of the process's devices was
                // found, usage is counted once, keyed by the target role and the first found
                // device's role. For example, moving from a device with role A to one with role B
                // calls IncrementUsage(B, A, 1).
                if (isSameDevice && audioDevicesForNotifications.Count > 0)
                {
                    var originalDevice = audioDevicesForNotifications[0];

                    _audioDeviceRoutingRepository.IncrementUsage(
                        targetDevice.Role,
                        originalDevice.Role,
                        amount: 1);
                }

                // The target is appended even if it is already in the list, so it can be notified
                // twice. If an earlier step throws, only the devices gathered so far are notified.
                audioDevicesForNotifications.Add(targetDevice);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Unable to increment usage on apps routings");
            }

            // Notification runs whether or not routing was attempted, so the frontend receives
            // fresh lists even when the flows differ.
            NotifyOnRouting(audioDevicesForNotifications, deviceDataFlow);
        }

        /// <summary>
        /// Runs once per watcher. It unsubscribes, drops and disposes the watcher whether or not
        /// routing failed.
        /// </summary>
        private void OnAudioSessionRouted(object sender, AudioSessionRoutedEventArgs e)
        {
            // Failure handling runs before cleanup, while the watcher is still in the list. A
            // sender that is not an IRoutingWatcher is never removed from _routingWatchers.
            if (e.HasFailed)
            {
                HandleProcessRoutingFailure(e.ProcessId);
            }

            if (sender is IRoutingWatcher watcher)
            {
                watcher.AudioSessionRouted -= OnAudioSessionRouted;
                _routingWatchers.Remove(watcher);
                (watcher as IDisposable)?.Dispose();
            }
        }

        private void HandleProcessRoutingFailure(int processId)
        {
            // The error is stored before the client is notified, so IsRoutingErrorProne can
            // already see the process when the lists below are filtered.
            _audioDeviceRoutingRepository.StoreRoutingError(processId);

            // We update the client if any. Sent as RoutingError
            var processDeviceIds = _audioSessionService.GetProcessDeviceIds(processId);
            foreach (var deviceId in processDeviceIds)
            {
                var audioDevice = _audioDevicesInformationService.GetAudioDevice(deviceId);
                if (audioDevice == null)
                {
                    continue;
                }

                var audioSessions = _audioSessionService.GetDeviceAudioSessions(deviceId);
                foreach (var audioSession in audioSessions)
                {
                    if (audioSession.ProcessId != processId || audioSession.State != AudioSessionState.Active)
                    {
                        continue;
                    }

                    // The flag is set before the list is filtered and copied, so the copies sent
                    // carry it. A device holding two active sessions of the process is sent twice,
                    // once for each session.
                    audioSession.RoutingErrorDetected = true;
                    SendAudioSessionDataToClient(
                        new DeviceAudioSessions(
                            deviceId,
                            audioDevice.Role,
                            audioDevice.DataFlow,
                            GetFilteredAudioSessions(audioSessions)),
                        SonarEventRoutingData);
                }
            }
        }

        private void NotifyOnRouting(IEnumerable<AudioDevice> audioDevices, DeviceDataFlow dataFlow)
        {
            // The returned task is not awaited, so SetDefaultAudioEndpoint returns at once. The
            // session lists are read only after the delay, so they reflect the state one second
            // after the switch.
            Task.Run(async () =>
            {
                // Delay needed because it seems the device changes, for bluetooth speakers at least, goes through a short very low
                // volume stage with specific trigger of the peak meter. The delay is also required to get the on click event
                // on Gx7 281
                await Task.Delay(_routingNotificationDelay).ConfigureAwait(false);
                foreach (var audioDevice in audioDevices)
                {
                    try
                    {
                        var audioSessions = _audioSessionService.GetDeviceAudioSessions(audioDevice.ID);
                        // Only devices whose data flow matches the routed flow are sent. A failure
                        // on one device is logged and the loop moves on to the next.
                        if (audioDevice.DataFlow == dataFlow)
                        {
                            SendAudioSessionDataToClient(
                                new DeviceAudioSessions(
                                    audioDevice.ID,
                                    audioDevice.Role,
                                    audioDevice.DataFlow,
                                    GetFilteredAudioSessions(audioSessions)),
                                SonarEventRoutingData);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warning(e, "Unable to notify client on default audio endpoint set");
                    }
                }
            }).ConfigureAwait(false);
        }

        private void OnSessionClosed(object sender, AudioSessionEventArgs e)
        {
            if (e.AudioSession == null)
            {
                return;
            }

            // Null sessions, system sounds and excluded processes produce no event;
            // OnSessionOpened applies the same filter.
            if (!e.AudioSession.IsSystemSound && IsValidProcess(e.AudioSession.ProcessName))
            {
                HandleAudioSessionEvent(e.DeviceId, e.AudioSession, SonarEventAudioSessionClosedData);
            }
        }

        private void OnSessionOpened(object sender, AudioSessionEventArgs e)
        {
            if (e.AudioSession == null)
            {
                return;
            }

            if (!e.AudioSession.IsSystemSound && IsValidProcess(e.AudioSession.ProcessName))
            {
                HandleAudioSessionEvent(e.DeviceId, e.AudioSession, SonarEventAudioSessionOpenedData);
            }
        }

        private void HandleAudioSessionEvent(string deviceId, AudioSession audioSession, string webSocketEvent)
        {
            try
            {
                // A device ID that is empty or unknown sends nothing. Any exception in this method
                // is discarded without logging.
                if (string.IsNullOrEmpty(deviceId))
                {
                    _logger.Warning("HandleAudioSessionEvent: received empty device ID.");
                    return;
                }

                var device = _audioDevicesInformationService.GetAudioDevice(deviceId);
                if (device != null)
                {
                    SendAudioSessionDataToClient(
                        new DeviceAudioSessions(
                            device.ID,
                            device.Role,
                            device.DataFlow,
                            GetFilteredAudioSessions(new List<AudioSession> { audioSession })),
                        webSocketEvent);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SendAudioSessionDataToClient(DeviceAudioSessions data, string webSocketEvent)
        {
            // The payload is wrapped as an event name plus data and sent as a single JSON message.
            // Serialization or send failures are logged at Error level and are not rethrown.
            var eventData = new WebSocketEvent { Event = webSocketEvent, Data = data };
            try
            {
                var message = JsonConvert.SerializeObject(eventData);
                _webSocketConnectionManager.SendMessage(message);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"There was an error trying to send audio session data back to the frontend");
            }
        }

        private List<AudioSession> GetFilteredAudioSessions(IEnumerable<AudioSession> audioSessions)
        {
            // The filter runs before the Select, so IsRoutingErrorProne only sees sessions with a
            // non-empty process name. The `with` expression makes a copy, so setting
            // IsRoutingErrorProne does not change the input sessions.
            return audioSessions
                .Where(audioSession => IsValidProcess(audioSession.ProcessName))
                .Select(audioSession => audioSession with { IsRoutingErrorProne = IsRoutingErrorProne(audioSession) })
                .ToList();
        }

        private bool IsValidProcess(string processName)
        {
            // The name is upper-cased before lookup, so "game.exe" is checked as "GAME.EXE". A
            // null excluded list means nothing is excluded.
            return !string.IsNullOrEmpty(processName) &&
                _audioDeviceRoutingRepository.GetExcludedProcesses()?.Contains(processName.ToUpperInvariant()) != true;
        }

        private bool IsRoutingErrorProne(AudioSession audioSession)
        {
            // Unlike the excluded list, this list is not null-checked; the same upper-case
            // comparison applies.
            return _audioDeviceRoutingRepository.GetErrorProneProcesses().Contains(audioSession.ProcessName.ToUpperInvariant());
        }
    }
}
