/*
 * Relays audio session activity and per-process device routing to a websocket client. The
 * constructor subscribes to session opened and closed events, which are filtered and sent as JSON
 * events. SetDefaultAudioEndpoint asks the interop layer to move a process to a target device and
 * creates a RoutingWatcher to judge whether the move happened. It then records role-to-role usage
 * in the repository and, after a one-second delay, pushes the session lists of the source and
 * target devices. A failed move stores the process id and resends that process's active sessions
 * with an error flag. Every outgoing session list goes through GetFilteredAudioSessions.
 */
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.AudioDeviceRouting.Repository;
using QuaraTix.Services.AudioDeviceRouting.Watchers;
using QuaraTix.Services.AudioSessions;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;

namespace QuaraTix.Services.AudioDeviceRouting;

public class AudioDeviceRoutingService : IAudioDeviceRoutingService
{
    private const string SonarEventAudioSessionOpenedData = "SONAR_EVENT_AUDIO_SESSION_OPENED_DATA";
    private const string SonarEventAudioSessionClosedData = "SONAR_EVENT_AUDIO_SESSION_CLOSED_DATA";
    private const string SonarEventRoutingData = "SONAR_EVENT_ROUTING_DATA";

    /// <summary>
    /// Wait before the post-routing push, so the session lists read afterwards can reflect the
    /// move.
    /// </summary>
    private static readonly TimeSpan _routingNotificationDelay = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Watch window given to each watcher: if a close on the source and an open on the target are
    /// not both seen within 500 ms, the watcher reports failure.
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
    /// Pending watchers are held here so they stay referenced until OnAudioSessionRouted removes
    /// them.
    /// </summary>
    private readonly List<IRoutingWatcher> _routingWatchers = [];

    public AudioDeviceRoutingService(IAudioSessionService audioSessionService,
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

        // From construction on, every session open and close reported by the session service
        // reaches the client through these two handlers.
        _audioSessionService.SessionOpened += OnSessionOpened;
        _audioSessionService.SessionClosed += OnSessionClosed;
    }

    /// <summary>
    /// Builds one entry per device with its filtered sessions. A device whose sessions are all
    /// excluded still appears, with an empty list.
    /// </summary>
    public IEnumerable<DeviceAudioSessions> GetDevicesApplications()
    {
        // Every device is listed, virtual or not.
        var deviceAudioSessions = _audioSessionService.GetDevicesAudioSessions(onlySteelSeriesVAD: false, removeSteelSeriesVAD: false);
        var devicesAudioSessionList = new List<DeviceAudioSessions>();
        foreach(KeyValuePair<AudioDevice, IEnumerable<AudioSession>> deviceAudioSession in deviceAudioSessions)
        {
            devicesAudioSessionList.Add(new DeviceAudioSessions(
                deviceAudioSession.Key.ID,
                deviceAudioSession.Key.Role,
                deviceAudioSession.Key.DataFlow,
                GetFilteredAudioSessions(deviceAudioSession.Value))
            );
        }

        return devicesAudioSessionList;
    }

    public string GetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow)
    {
        return _audioDeviceRoutingInteropService.GetDefaultAudioEndpoint(processId, deviceDataFlow);
    }

    /// <summary>
    /// The process's current device ids are read before the interop call, so they name the devices
    /// it is routed away from. The client is notified even when no routing is attempted.
    /// </summary>
    public void SetDefaultAudioEndpoint(uint processId, DeviceDataFlow deviceDataFlow, string targetDeviceId)
    {
        var audioDeviceIds = _audioSessionService.GetProcessDeviceIds((int)processId).ToList();

        AudioDevice targetAudioDevice = _audioDevicesInformationService.GetAudioDevice(targetDeviceId);
        // Unknown target: nothing is routed, no usage is counted and no notification is sent.
        if (targetAudioDevice == null)
        {
            _logger.Warning($"Default device not set: {targetDeviceId} not found.");
            return;
        }
        bool dataFlowMatched = targetAudioDevice.DataFlow == deviceDataFlow;

        // Routing needs at least one current session and a matching data flow. The watcher tracks
        // only the first source device: a process on [A, B] moved to T succeeds once a close on A
        // and an open on T are seen.
        if (audioDeviceIds.Count != 0 && dataFlowMatched)
        {
            // The watcher is created and subscribed before the interop call, so session events
            // caused by that call cannot arrive before it listens.
            var routingWatcher = _routingErrorWatcherFactory.CreateWatcher((int)processId, audioDeviceIds[0], targetDeviceId, _defaultDuration);
            routingWatcher.AudioSessionRouted += OnAudioSessionRouted;
            _routingWatchers.Add(routingWatcher);
            _audioDeviceRoutingInteropService.SetDefaultAudioEndpoint(processId, deviceDataFlow, targetDeviceId);
        }

        // Get all audio devices before and after routing but only increment the usage
        // for apps that were controlled by the user and not automatically, i.e on app start
        var audioDevices = new List<AudioDevice>();
        // If a lookup or the usage update throws, the devices gathered so far are still notified,
        // but the target is not added.
        try
        {
            foreach (var audioDeviceId in audioDeviceIds)
            {
                var audioDevice = _audioDevicesInformationService.GetAudioDevice(audioDeviceId);
                if (audioDevice is not null)
                {
                    audioDevices.Add(audioDevice);
                }
            }

            // The app was manually routed, so increment the usage
            if (dataFlowMatched && audioDevices.Count != 0)
            {
                var previousAudioDevice = audioDevices[0]; // Any device should have the same role
                // Counts one routing into the target's role from the previous device's role.
                _audioDeviceRoutingRepository.IncrementUsage(targetAudioDevice.Role, previousAudioDevice.Role);
            }
 
            // The target goes last, so the delayed push covers the source devices and the target.
            audioDevices.Add(targetAudioDevice);
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Unable to increment usage on apps routings");
        }
        // Returns at once; the push runs on a background task.
        NotifyOnRouting(audioDevices, deviceDataFlow);
    }

    /// <summary>
    /// Failure is recorded before unsubscribing. The first raise also disposes the watcher, which
    /// releases its timer and its session handlers.
    /// </summary>
    private void OnAudioSessionRouted(object sender, AudioSessionRoutedEventArgs e)
    {
        if (e.HasFailed)
        {
            HandleProcessRoutingFailure(e.ProcessId);
        }

        if (sender is IRoutingWatcher watcher)
        {
            watcher.AudioSessionRouted -= OnAudioSessionRouted;
            // Dropping it from the list releases the service's last reference to the watcher.
            _routingWatchers.Remove(watcher);
            (watcher as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Stores the failing process id, then walks every device the process currently has sessions
    /// on. For each active session of that process, it sets the error flag and sends the device's
    /// whole filtered session list. Two active sessions on one device therefore send two messages.
    /// </summary>
    private void HandleProcessRoutingFailure(int processId)
    {
        _audioDeviceRoutingRepository.StoreRoutingError(processId);

        var audioDeviceIds = _audioSessionService.GetProcessDeviceIds(processId).ToList();
        foreach (string id in audioDeviceIds)
        {
            var audioDevice = _audioDevicesInformationService.GetAudioDevice(id);
            if (audioDevice is not null)
            {
                var audioSessions = _audioSessionService.GetDeviceAudioSessions(id);
                foreach (var audioSession in audioSessions)
                {
                    if (audioSession.ProcessId == processId
                        && audioSession.State == AudioSessionState.Active)
                    {
                        // Set before filtering, so the copies made by the `with` expression in
                        // GetFilteredAudioSessions carry the flag.
                        audioSession.RoutingErrorDetected = true;
                        SendAudioSessionDataToClient(
                            new DeviceAudioSessions(
                                id,
                                audioDevice.Role,
                                audioDevice.DataFlow,
                                GetFilteredAudioSessions(audioSessions)
                                ),
                            SonarEventRoutingData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fire-and-forget: the task is not awaited, so callers never see its exceptions. Only devices
    /// whose data flow equals the routed flow are sent. Each device has its own try, so one failure
    /// does not stop the others.
    /// </summary>
    private void NotifyOnRouting(IEnumerable<AudioDevice> audioDevices, DeviceDataFlow dataFlow)
    {
        Task.Run(async () =>
        {
            await Task.Delay(_routingNotificationDelay).ConfigureAwait(false);
            foreach (var audioDevice in audioDevices)
            {
                try
                {
                    var audioSessions = _audioSessionService.GetDeviceAudioSessions(audioDevice.ID);
                    if (audioDevice.DataFlow == dataFlow)
                    {
                        SendAudioSessionDataToClient(
                            new DeviceAudioSessions(
                                audioDevice.ID,
                                audioDevice.Role,
                                audioDevice.DataFlow,
                                GetFilteredAudioSessions(audioSessions)
                                ),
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

    /// <summary>
    /// Ignores null sessions, system sounds and excluded or unnamed processes before forwarding.
    /// </summary>
    private void OnSessionClosed(object sender, AudioSessionEventArgs e)
    {
        if (e.AudioSession == null)
        {
            return;
        }

        if (!e.AudioSession.IsSystemSound
            && IsValidProcess(e.AudioSession.ProcessName))
        {
            HandleAudioSessionEvent(e.DeviceId, e.AudioSession, SonarEventAudioSessionClosedData);
        }
    }

    /// <summary>
    /// Same filters as OnSessionClosed, applied to newly opened sessions.
    /// </summary>
    private void OnSessionOpened(object sender, AudioSessionEventArgs e)
    {
        if (e.AudioSession == null)
        {
            return;
        }

        if (!e.AudioSession.IsSystemSound
            && IsValidProcess(e.AudioSession.ProcessName))
        {
            HandleAudioSessionEvent(e.DeviceId, e.AudioSession, SonarEventAudioSessionOpenedData);
        }
    }

    /// <summary>
    /// Sends a single session wrapped with its device's details. Exceptions from the device lookup
    /// are discarded here; SendAudioSessionDataToClient logs its own send failures.
    /// </summary>
    private void HandleAudioSessionEvent(string deviceId, AudioSession audioSession, string webSocketEvent)
    {
        try
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                _logger.Warning("HandleAudioSessionEvent: received empty device ID.");
                return;
            }

            var audioDevice = _audioDevicesInformationService.GetAudioDevice(deviceId);
            if(audioDevice != null)
            {
                SendAudioSessionDataToClient(new DeviceAudioSessions(
                    audioDevice.ID,
                    audioDevice.Role,
                    audioDevice.DataFlow,
                    GetFilteredAudioSessions([audioSession])
                    ),
                webSocketEvent);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Wraps the data in a WebSocketEvent with the event name, serializes it with Newtonsoft.Json
    /// and hands the text to the connection manager. Errors are logged and not rethrown.
    /// </summary>
    private void SendAudioSessionDataToClient(DeviceAudioSessions data, string webSocketEvent)
    {
        var webSocketEventMessage = new WebSocketEvent
        {
            Event = webSocketEvent,
            Data = data
        };

        try
        {
            var message = JsonConvert.SerializeObject(webSocketEventMessage);
            _webSocketConnectionManager.SendMessage(message);
        }
        catch (Exception e)
        {
            _logger.Error(e, "There was an error trying to send audio session data back to the frontend");
        }
    }

    /// <summary>
    /// Drops excluded or unnamed processes and copies each kept session with a `with` expression,
    /// so the input sessions are left unchanged. Because unnamed sessions are removed first,
    /// IsRoutingErrorProne never gets an empty name here.
    /// </summary>
    private List<AudioSession> GetFilteredAudioSessions(IEnumerable<AudioSession> audioSessions)
    {
        return audioSessions.Where(audioSession => IsValidProcess(audioSession.ProcessName))
                            .Select(audioSession =>
                                    audioSession with
                                    {
                                        IsRoutingErrorProne = IsRoutingErrorProne(audioSession)
                                    })
                            .ToList();
    }

    private bool IsValidProcess(string processName)
    {
        if (string.IsNullOrEmpty(processName))
        {
            return false;
        }
        // Comparison is by upper-cased name against the upper-cased stored list, so "app.exe"
        // matches "APP.EXE". If the list is null, `?.Contains` yields null and `!= true` treats
        // the process as valid.
        return _audioDeviceRoutingRepository.GetExcludedProcesses()?.Contains(processName.ToUpperInvariant()) != true;
    }

    private bool IsRoutingErrorProne(AudioSession audioSession)
    {
        // Also matches by upper-cased name, against the error-prone list.
        return _audioDeviceRoutingRepository.GetErrorProneProcesses().Contains(audioSession.ProcessName.ToUpperInvariant());
    }
}
