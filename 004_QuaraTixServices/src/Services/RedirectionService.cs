/*
 * Routes audio through a shared redirection engine in one of two modes, classic or stream, taken
 * from the mode service. At construction and on each mode change, SetMode resets every engine
 * redirection and then applies the new mode. Classic mode lets each classic redirection apply its
 * own device. Stream mode applies each stream redirection, refreshes stream monitoring and enables
 * a fixed set of engine redirections. Device-state events and engine routing errors go to both a
 * classic and a stream handler, and each handler checks ModeId so that only the one for the
 * current mode acts; state changes are pushed to websocket clients and raised as events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.StreamRedirection;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Redirections.ClassicRedirections;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.Redirections.Repository;
using QuaraTix.Services.Redirections.StreamRedirections;
using IClassicRedirectionService = QuaraTix.Services.Redirections.IClassicRedirectionService;
using IRedirectionService = QuaraTix.Services.Redirections.IRedirectionService;
using IStreamRedirectionService = QuaraTix.Services.Redirections.IStreamRedirectionService;
using ClassicRedirection = QuaraTix.Models.Redirection.ClassicRedirection;
using StreamRedirection = QuaraTix.Models.Redirection.StreamRedirection;
using QuaraTix.Services.Constants;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Analytics;
using Newtonsoft.Json;

namespace QuaraTix.Services.Redirections;

public partial class RedirectionService : IClassicRedirectionService, IRedirectionService, IStreamRedirectionService
{
    /// <summary>
    /// Classic redirections in this list are reapplied when their own real device becomes active in
    /// classic mode; classic redirections with other ids are not.
    /// </summary>
    private static readonly IEnumerable<RedirectionId> _libClassicRedirectionIds = new List<RedirectionId>
    {
        RedirectionId.Chat,
        RedirectionId.Mic
    };

    /// <summary>
    /// Engine redirections whose stale device ids are cleared after a routing error in stream mode;
    /// unlike the classic list, this one also includes MicCopy.
    /// </summary>
    private static readonly IEnumerable<RedirectionId> _libRedirectionIds = new List<RedirectionId>
    {
        RedirectionId.Chat,
        RedirectionId.Mic,
        RedirectionId.MicCopy
    };
    
    /// <summary>
    /// Sent over the websocket with no Data, so the message only signals that redirection status
    /// may have changed.
    /// </summary>
    private const string SonarEventRedirectionStatusUpdate = "SONAR_EVENT_REDIRECTION_STATUS_UPDATE";

    private readonly IRedirectionEngine _redirectionEngine;
    private readonly IModeService _modeService;
    /// <summary>
    /// The constructor replaces this empty initial dictionary with one built from the injected
    /// classic redirections and keyed by their Id.
    /// </summary>
    private readonly Dictionary<RedirectionId, IClassicRedirection> _classicRedirections = new Dictionary<RedirectionId, IClassicRedirection>();
    private readonly IAudioDevicesInformationService _audioDeviceService;
    private readonly IAudioDevicesInteropService _audioDevicesInteropService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly ILogger _logger;
    private readonly IAnalyticsService _analyticsService;

    private readonly IStreamRedirectionRepository _streamRedirectionRepository;
    private readonly IDeviceStreamRedirection _deviceStreamRedirection;

    /// <summary>
    /// The constructor replaces this one in the same way, keyed by each stream redirection's Id.
    /// </summary>
    private readonly Dictionary<StreamRedirectionId, IStreamRedirection> _streamRedirections = new Dictionary<StreamRedirectionId, IStreamRedirection>();
    /// <summary>
    /// Held while a stream-mode device-state event is handled, so two of those background handlers
    /// never relaunch redirections at the same time.
    /// </summary>
    private readonly object _operationLock = new object();
    /// <summary>
    /// Set by Start and passed to each classic redirection's ApplyClassicModeRedirection, so any
    /// apply done during construction sees false.
    /// </summary>
    private bool _isStarted;

    public event EventHandler<ClassicRedirectionDeviceChangedEventArgs>? DeviceChanged;
    public event EventHandler<RedirectionErrorEventArgs>? RedirectionFailed;

    /// <summary>
    /// Every dependency is required, and a null one throws ArgumentNullException. Construction
    /// already subscribes to events and applies the current mode, before Start has been called.
    /// </summary>
    public RedirectionService(IRedirectionEngine redirectionEngine, IModeService modeService, IStreamRedirectionRepository streamRedirectionRepository, IAudioDevicesInformationService audioDevicesInformationService, IAudioDevicesInteropService auudioDevicesInteropService, IWebSocketConnectionManager webSocketConnectionManager, IAnalyticsService analyticsService, ILogger logger, IEnumerable<IStreamRedirection> streamRedirections, IEnumerable<IClassicRedirection> classicRedirections, IDeviceStreamRedirection deviceStreamRedirection)
    {
        _redirectionEngine = redirectionEngine ?? throw new ArgumentNullException(nameof(redirectionEngine));
        _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
        _streamRedirectionRepository = streamRedirectionRepository ?? throw new ArgumentNullException(nameof(streamRedirectionRepository));
        _audioDeviceService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _audioDevicesInteropService = auudioDevicesInteropService ?? throw new ArgumentNullException(nameof(auudioDevicesInteropService));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _deviceStreamRedirection = deviceStreamRedirection ?? throw new ArgumentNullException(nameof(deviceStreamRedirection));

        if (streamRedirections == null)
        {
            throw new ArgumentNullException(nameof(streamRedirections));
        }

        ArgumentNullException.ThrowIfNull(classicRedirections);

        // ToDictionary throws if two injected redirections share an Id, so each id may map to only
        // one implementation.
        _streamRedirections = streamRedirections.ToDictionary(streamRedirection => streamRedirection.Id);
        _classicRedirections = classicRedirections.ToDictionary(redirection => redirection.Id);

        using (_logger.TimeAnalysis())
        {
            // ModeId must be set first because it is the argument to SetMode below; forceUpdate
            // makes SetMode apply it even though it equals the current value.
            ModeId = _modeService.ModeId;
            InitializeClassicRedirectionService();
            // Two handlers are subscribed to the same device event: the classic one inside
            // InitializeClassicRedirectionService and this stream one. Each returns early outside
            // its own mode.
            _audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandlerStream;
            SetMode(ModeId, true);
            // Later mode changes call SetMode without force, so a ModeChanged event that carries
            // the current mode does nothing.
            _modeService.ModeChanged += (_, e) => SetMode(e.ModeId);
            // Each routing error is passed to both the classic and the stream error paths, and
            // each path ignores errors outside its mode.
            _redirectionEngine.RedirectionFailed += OnRedirectionErrors;
        }
    }

    private void InitializeClassicRedirectionService()
    {
        using (_logger.TimeAnalysis())
        {
            _audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;
        }
    }

    /// <summary>
    /// Builds new models on every enumeration. Each model calls IsRunning, which reports false
    /// outside classic mode.
    /// </summary>
    public IEnumerable<ClassicRedirection> ClassicRedirections => _classicRedirections.Keys.Select(redirectionId => GetClassicModel(redirectionId));

    public IEnumerable<RedirectionId> RedirectionIds => _classicRedirections.Keys;

    /// <summary>
    /// An id with no classic redirection makes Validate throw ArgumentOutOfRangeException.
    /// </summary>
    public string GetDeviceId(RedirectionId redirectionId)
    {
        using (_logger.TimeAnalysis())
        {
            Validate(redirectionId);
            return _classicRedirections[redirectionId].GetDeviceId();
        }
    }

    /// <summary>
    /// Stores the device, reapplies it (in classic mode only), then raises DeviceChanged with the
    /// old id and the id read back after the set. The id is looked up with the indexer, so an
    /// unknown id throws KeyNotFoundException rather than Validate's exception.
    /// </summary>
    public ClassicRedirection SetDeviceId(RedirectionId redirectionId, string deviceId)
    {
        using (_logger.TimeAnalysis())
        {
            var redirection = _classicRedirections[redirectionId];
            var previous = redirection.GetDeviceId();
            redirection.SetDeviceId(deviceId);
            ApplyClassicModeRedirection(redirectionId);
            DeviceChanged?.Invoke(this, new ClassicRedirectionDeviceChangedEventArgs(redirectionId, previous, redirection.GetDeviceId()));
            return GetClassicModel(redirectionId);
        }
    }

    /// <summary>
    /// Asks the engine directly, so it answers for any engine id, not only ids in the classic
    /// dictionary.
    /// </summary>
    public bool IsEnabled(RedirectionId redirectionId)
    {
        return _redirectionEngine.IsEnabled(redirectionId);
    }

    /// <summary>
    /// The websocket status update is sent after every call, whether or not the state actually
    /// changed.
    /// </summary>
    public void SetEnabled(RedirectionId redirectionId, bool isEnabled)
    {
        using (_logger.TimeAnalysis())
        {
            _redirectionEngine.SetEnabled(redirectionId, isEnabled);
            _logger.Debug($"Change state of {redirectionId} to {isEnabled}");
            SendSocketNotification();
        }
    }

    /// <summary>
    /// Returns false in any mode other than Classic, whatever the redirection itself reports.
    /// </summary>
    public bool IsRunning(RedirectionId redirectionId)
    {
        using (_logger.TimeAnalysis())
        {
            Validate(redirectionId);
            return ModeId == ModeId.Classic && _classicRedirections[redirectionId].IsRunning();
        }
    }

    /// <summary>
    /// Sets the same device on the redirection mapped from each render role, then returns all
    /// classic models. Each mapped id must exist in the classic dictionary, because SetDeviceId
    /// uses the indexer.
    /// </summary>
    public IEnumerable<ClassicRedirection> SetRenderRedirectionsDeviceId(string deviceId)
    {
        foreach (var role in VadsRole.RenderRoles)
        {
            SetDeviceId(role.ToRedirectionId(), deviceId);
        }
        return ClassicRedirections;
    }

    /// <summary>
    /// Refreshes the mic virtual device ids once here, and again inside each per-redirection apply.
    /// </summary>
    private void ApplyClassicModeRedirections()
    {
        _logger.Debug($"apply classic mode devices");
        SetVadDeviceIds();

        foreach (var redirection in _classicRedirections.Values)
        {
            ApplyClassicModeRedirection(redirection.Id);
        }
    }

    /// <summary>
    /// Does nothing outside classic mode, so in stream mode SetDeviceId only stores the device.
    /// Otherwise the mic virtual device ids are refreshed in the engine before the redirection
    /// applies itself with the current started flag.
    /// </summary>
    private void ApplyClassicModeRedirection(RedirectionId redirectionId)
    {
        if (ModeId == ModeId.Classic)
        {
            SetVadDeviceIds();
            _classicRedirections[redirectionId].ApplyClassicModeRedirection(_isStarted);
            SendSocketNotification();
        }
    }

    private void Validate(RedirectionId redirectionId)
    {
        if (!_classicRedirections.ContainsKey(redirectionId))
        {
            throw new ArgumentOutOfRangeException(nameof(redirectionId), redirectionId, $"Invalid redirection id ({redirectionId})");
        }
    }

    private ClassicRedirection GetClassicModel(IClassicRedirection redirection)
    {
        return new ClassicRedirection
        {
            Id = redirection.Id,
            DeviceId = redirection.GetDeviceId(),
            IsRunning = IsRunning(redirection.Id)
        };
    }

    /// <summary>
    /// Used by the ClassicRedirections property and SetDeviceId; an unknown id throws
    /// KeyNotFoundException.
    /// </summary>
    private ClassicRedirection GetClassicModel(RedirectionId redirectionId)
    {
        return GetClassicModel(_classicRedirections[redirectionId]);
    }

    /// <summary>
    /// Runs on a thread-pool task so the interop callback returns at once, and logs any exception
    /// as a warning. Only an Active state in classic mode has any effect. Two things can follow: if
    /// the device is the render virtual device for a redirection's role, the first matching
    /// redirection is reapplied; separately, each Chat or Mic redirection whose own device matches
    /// is reapplied.
    /// </summary>
    private void DeviceStateChangedEventHandler(object sender, DeviceStateEventArgs e)
    {
        Task.Run(() =>
        {
            try
            {
                if (ModeId == ModeId.Classic && e.State == State.Active)
                {
                    // This query is lazy, so GetVadDeviceId, which lists audio devices, runs for
                    // each key during Any and again during First.
                    var vadRedirectionIds = _classicRedirections.Keys.Where(r => e.DeviceID == GetVadDeviceId(r.ToRole(), DeviceDataFlow.Render));
                    if (vadRedirectionIds.Any())
                    {
                        ApplyClassicModeRedirection(vadRedirectionIds.First());
                    }

                    // Filtered by _libClassicRedirectionIds, so other classic redirections are not
                    // reapplied even when their device matches.
                    var realRedirections = _classicRedirections.Values.Where(r => e.DeviceID == r.GetDeviceId() && _libClassicRedirectionIds.Contains(r.Id));

                    foreach (var redirection in realRedirections)
                    {
                        ApplyClassicModeRedirection(redirection.Id);
                    }
                }
            }
            catch (Exception err)
            {
                _logger.Warning(err, "Could not handle devices state change");
            }
        });
    }

    /// <summary>
    /// The mode is checked on the caller's thread. The task then disables the engine redirection,
    /// notifies socket clients and raises RedirectionFailed, and logs any exception instead of
    /// throwing.
    /// </summary>
    private void OnClassicRedirectionErrors(RedirectionId redirectionId, RoutingError errorCode)
    {
        if (ModeId != ModeId.Classic)
        {
            return;
        }

        Task.Run(() =>
        {
            try
            {
                _logger.Debug($"Stop redirection {redirectionId} for {errorCode}");
                _redirectionEngine.SetEnabled(redirectionId, false);
                SendSocketNotification();
                RedirectionFailed?.Invoke(this, new RedirectionErrorEventArgs(redirectionId, errorCode));

            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unable to handle redirection {redirectionId} error");
            }
        }).ConfigureAwait(false);
    }
}

public partial class RedirectionService
{
    /// <summary>
    /// Raised at the end of every SetMode call that does not return early, even when applying the
    /// mode failed.
    /// </summary>
    public event EventHandler<ModeChangedEventArgs>? ModeChanged;

    /// <summary>
    /// Marks the service as started and forces a full reapply of the current mode. Classic
    /// redirections applied during construction with _isStarted false are then applied again with
    /// true.
    /// </summary>
    public void Start()
    {
        using (_logger.TimeAnalysis())
        {
            _isStarted = true;
            SetMode(ModeId, true);
        }
    }

    /// <summary>
    /// The setter enables or disables MicPlayer in the engine whatever its device is. Enabling it
    /// with no output device only logs a warning.
    /// </summary>
    public bool IsMicPlayerEnabled
    {
        get => _redirectionEngine.IsEnabled(RedirectionId.MicPlayer);
        set
        {
            _redirectionEngine.SetEnabled(RedirectionId.MicPlayer, value);
            if (value && string.IsNullOrEmpty(_redirectionEngine.GetOutputDeviceId(RedirectionId.MicPlayer)))
            {
                _logger.Warning("Cannot start mic recorder redirection without device");
            }
        }
    }

    /// <summary>
    /// SetMode writes this after ResetAll, so handlers that run during the reset still see the
    /// previous mode.
    /// </summary>
    public ModeId ModeId { get; private set; }

    /// <summary>
    /// For example, if the mode is Classic and an event carries Classic, it returns at once; if the
    /// event carries Stream, every engine redirection is reset, ModeId becomes Stream and stream
    /// mode is applied. A mode other than Classic or Stream only gets the reset. Errors while
    /// applying are logged, and ModeChanged is still raised in finally.
    /// </summary>
    private void SetMode(ModeId modeId, bool forceUpdate = false)
    {
        if (modeId == ModeId && !forceUpdate)
        {
            return;
        }

        ResetAll();
        ModeId = modeId;

        try
        {
            switch (modeId)
            {
                case ModeId.Classic:
                    ApplyClassicModeRedirections();
                    break;
                case ModeId.Stream:
                    ApplyStreamModeRedirections();
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Could not apply {modeId} redirection mode");
        }
        finally
        {
            ModeChanged?.Invoke(this, new ModeChangedEventArgs(modeId));
        }
    }

    /// <summary>
    /// Covers every id the engine reports, which can include ids with no classic or stream
    /// redirection object.
    /// </summary>
    private void ResetAll()
    {
        foreach (var redirectionId in _redirectionEngine.RedirectionIds)
        {
            Reset(redirectionId);
        }
    }

    /// <summary>
    /// Disables the redirection first and then clears all four device slots with null. A failure is
    /// logged, so ResetAll still goes on to the remaining ids.
    /// </summary>
    private void Reset(RedirectionId redirectionId)
    {
        try
        {
            _logger.Debug($"Redirection {redirectionId} reset");
            _redirectionEngine.SetEnabled(redirectionId, false);
            _redirectionEngine.SetInputDeviceId(redirectionId, null);
            _redirectionEngine.SetOutputDeviceId(redirectionId, null);
            _redirectionEngine.SetAuxOutputDeviceId(redirectionId, null);
            _redirectionEngine.SetKeepAliveDeviceId(redirectionId, null);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Could not reset redirection {redirectionId}");
        }
    }

    /// <summary>
    /// A failure is logged instead of thrown, so callers that have already changed engine state do
    /// not fail afterwards.
    /// </summary>
    private void SendSocketNotification()
    {
        try
        {
            _webSocketConnectionManager.SendMessage(JsonConvert.SerializeObject(new WebSocketEvent()
            {
                Event = SonarEventRedirectionStatusUpdate
            }));
        }
        catch (Exception e)
        {
            _logger.Error(e, "Redirection socket message failed");
        }
    }

    /// <summary>
    /// Searches both active and disabled devices of the given flow and returns the first one with
    /// the role. It returns an empty string when none matches, and callers treat that as no virtual
    /// device.
    /// </summary>
    private string GetVadDeviceId(DeviceRole role, DeviceDataFlow dataFlow)
    {
        var devices = _audioDeviceService.GetAudioDevices(dataFlow, State.Active | State.Disabled, true, false);

        var vadDevices = devices.FindAll(vad => vad.Role == role);
        if (vadDevices.Count == 0)
        {
            return string.Empty;
        }
        else
        {
            return vadDevices[0].ID;
        }
    }

    /// <summary>
    /// Routes the ChatCapture render virtual device to Mic as its output, and to MicCopy and
    /// MicPlayer as their input. If that device is missing or not active (GetActiveAudioDevice
    /// returns null), all three are set to an empty string, whereas Reset uses null.
    /// </summary>
    private void SetVadDeviceIds()
    {
        var vadDeviceId = GetVadDeviceId(DeviceRole.ChatCapture, DeviceDataFlow.Render);
        if (!string.IsNullOrEmpty(vadDeviceId) && _audioDeviceService.GetActiveAudioDevice(vadDeviceId) != null)
        {
            var vaId = vadDeviceId;
            _logger.Debug($"Sonar mic device set for redirection");
            _redirectionEngine.SetOutputDeviceId(RedirectionId.Mic, vaId);
            _redirectionEngine.SetInputDeviceId(RedirectionId.MicCopy, vaId);
            _redirectionEngine.SetInputDeviceId(RedirectionId.MicPlayer, vaId);
        }
        else
        {
            _logger.Debug($"Unable to set Sonar mic device");
            var vaId = string.Empty;
            _redirectionEngine.SetOutputDeviceId(RedirectionId.Mic, vaId);
            _redirectionEngine.SetInputDeviceId(RedirectionId.MicCopy, vaId);
            _redirectionEngine.SetInputDeviceId(RedirectionId.MicPlayer, vaId);
        }
    }

    /// <summary>
    /// Null event args are logged and dropped. The error code is logged as eight hex digits, so
    /// code 42 appears as 0x0000002A. Both mode handlers receive the error, and only the one for
    /// the current mode acts on it.
    /// </summary>
    private void OnRedirectionErrors(object sender, RoutingErrorEventArgs e)
    {
        if (e == null)
        {
            _logger.Error("Unkown redirection error with null eventArgs");
            return;
        }

        _logger.Warning($"Redirection {e.Redirection} error 0x{e.ErrorCode:X8} message {e.Message}");

        OnClassicRedirectionErrors(e.Redirection, (RoutingError)e.ErrorCode);
        OnStreamRedirectionErrors(e.Redirection, (RoutingError)e.ErrorCode);
    }
}

public partial class RedirectionService
{
    /// <summary>
    /// Enumerates every StreamRedirectionId enum value and looks each one up with the indexer, so
    /// an enum value with no injected redirection throws KeyNotFoundException during enumeration.
    /// </summary>
    public IEnumerable<StreamRedirection> StreamRedirections => Enum.GetValues(typeof(StreamRedirectionId)).Cast<StreamRedirectionId>().Select(id => GetStreamRedirectionModel(id));

    public event EventHandler<StreamRedirectionDeviceChangedEventArgs>? StreamDeviceChanged;
    public event EventHandler<StreamRedirectionIsEnabledChangedEventArgs>? IsEnabledChanged;
    public event EventHandler<StreamMonitoringStateChangedEventArgs>? StreamMonitoringStateChanged;

    public string GetDeviceId(StreamRedirectionId id)
    {
        return _streamRedirections[id].GetDeviceId();
    }

    /// <summary>
    /// Only when TrySetDeviceId returns true does it refresh monitoring (the new device can lock or
    /// unlock it), raise StreamDeviceChanged and send analytics. The model is returned in either
    /// case.
    /// </summary>
    public StreamRedirection SetDeviceId(StreamRedirectionId id, string deviceId)
    {
        using (_logger.TimeAnalysis())
        {
            if (_streamRedirections[id].TrySetDeviceId(deviceId))
            {
                RefreshStreamMonitoring();

                var args = new StreamRedirectionDeviceChangedEventArgs(id, deviceId);
                StreamDeviceChanged?.Invoke(this, args);
                _streamRedirections[id].SendDeviceIdAnalytics();
            }

            return GetStreamRedirectionModel(id);
        }
    }

    /// <summary>
    /// Follows the same pattern per device role: refresh, event and analytics happen only when
    /// TrySetEnabled reports a change.
    /// </summary>
    public StreamRedirection SetEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled)
    {
        using (_logger.TimeAnalysis())
        {
            if (_streamRedirections[id].TrySetEnabled(role, isEnabled))
            {
                RefreshStreamMonitoring();

                var args = new StreamRedirectionIsEnabledChangedEventArgs(id, role, isEnabled);
                IsEnabledChanged?.Invoke(this, args);
                _streamRedirections[id].SendIsEnabledChangedAnalytics(role, isEnabled);
            }

            return GetStreamRedirectionModel(id);
        }
    }

    /// <summary>
    /// Stored in the repository. The private setter writes through UpdateStreamMonitoringRepo,
    /// which tracks an analytics event on every write, including writes that do not change the
    /// value.
    /// </summary>
    public bool IsStreamMonitoringEnabled
    {
        get => _streamRedirectionRepository.IsStreamMonitoringEnabled;
        private set => UpdateStreamMonitoringRepo(value);
    }

    private const string StreamModeStreamMonitoringAnalytics = "streamMode.isStreamMonitoringEnabled";
    private const string SonarEventStreamMonitoringLockStatusUpdate = "SONAR_EVENT_STREAM_MONITORING_LOCK_STATUS_UPDATE";
    private bool _isStreamMonitoringLocked;

    /// <summary>
    /// The setter notifies websocket clients only when the value actually changes, so repeated
    /// refreshes with the same lock state send nothing.
    /// </summary>
    public bool IsStreamMonitoringLocked
    {
        get => _isStreamMonitoringLocked;
        private set
        {
            if (value != IsStreamMonitoringLocked)
            {
                _isStreamMonitoringLocked = value;
                SendIsStreamMonitoringLockedToClient();
            }
        }
    }

    /// <summary>
    /// Volume and mute calls are passed straight to the stream redirection for the given role, with
    /// no range check or event here.
    /// </summary>
    public void SetVolume(StreamRedirectionId id, DeviceRole role, float volume)
    {
        using (_logger.TimeAnalysis())
        {
            _streamRedirections[id].SetVolume(role, volume);
        }
    }

    public void SetMute(StreamRedirectionId id, DeviceRole role, bool mute)
    {
        using (_logger.TimeAnalysis())
        {
            _streamRedirections[id].SetMute(role, mute);
        }
    }

    public float GetVolume(StreamRedirectionId id, DeviceRole role)
    {
        using (_logger.TimeAnalysis())
        {
            return _streamRedirections[id].GetVolume(role);
        }
    }

    public bool GetMute(StreamRedirectionId id, DeviceRole role)
    {
        using (_logger.TimeAnalysis())
        {
            return _streamRedirections[id].GetMute(role);
        }
    }

    /// <summary>
    /// The order is: virtual device ids first, then each stream redirection, then monitoring (which
    /// may re-route Monitoring), and finally the six engine redirections are enabled.
    /// </summary>
    private void ApplyStreamModeRedirections()
    {
        _logger.Debug($"apply stream mode devices");
        SetVadDeviceIds();

        foreach (var id in _streamRedirections.Keys)
        {
            _streamRedirections[id].ApplyStreamModeRedirection();
        }

        RefreshStreamMonitoring();
        StartRedirections();
    }

    /// <summary>
    /// Each one is enabled on its own. A failure is logged at Debug level, so the rest still start;
    /// MicPlayer is not in this list.
    /// </summary>
    private void StartRedirections()
    {
        StartRedirection(RedirectionId.Game);
        StartRedirection(RedirectionId.Chat);
        StartRedirection(RedirectionId.Mic);
        StartRedirection(RedirectionId.Media);
        StartRedirection(RedirectionId.Aux);
        StartRedirection(RedirectionId.MicCopy);
    }

    /// <summary>
    /// Clears device ids that are set but no longer belong to an active device. For Mic the input
    /// slot is checked; for any other id the output and aux output slots are checked.
    /// </summary>
    private void ResetDisabledDeviceRedirection(RedirectionId id)
    {
        string? deviceId;
        if (id != RedirectionId.Mic)
        {
            deviceId = _redirectionEngine.GetOutputDeviceId(id);
            if (!string.IsNullOrEmpty(deviceId) && _audioDeviceService.GetActiveAudioDevice(deviceId) == null)
            {
                _redirectionEngine.SetOutputDeviceId(id, string.Empty);
            }

            deviceId = _redirectionEngine.GetAuxOutputDeviceId(id);
            if (!string.IsNullOrEmpty(deviceId) && _audioDeviceService.GetActiveAudioDevice(deviceId) == null)
            {
                _redirectionEngine.SetAuxOutputDeviceId(id, string.Empty);
            }
        }
        else
        {
            deviceId = _redirectionEngine.GetInputDeviceId(id);
            if (!string.IsNullOrEmpty(deviceId) && _audioDeviceService.GetActiveAudioDevice(deviceId) == null)
            {
                _redirectionEngine.SetInputDeviceId(id, string.Empty);
            }
        }
    }

    private void StartRedirection(RedirectionId id)
    {
        try
        {
            _redirectionEngine.SetEnabled(id, true);
        }
        catch (Exception e)
        {
            _logger.Debug(e, $"Unable to start {id} in stream mode");
        }
    }

    /// <summary>
    /// Reads device ids from the repository rather than from the redirections. It locks monitoring
    /// when the Monitoring device is empty or equals the Streaming device; for example, if both are
    /// the same device it locks. It returns false only when monitoring is both locked and enabled,
    /// and it also updates the lock as a side effect.
    /// </summary>
    private bool IsStreamMonitoringActivable()
    {
        var chatDeviceId = _streamRedirectionRepository.GetDeviceId(StreamRedirectionId.Monitoring);
        var gameDeviceId = _streamRedirectionRepository.GetDeviceId(StreamRedirectionId.Streaming);
        IsStreamMonitoringLocked = gameDeviceId == chatDeviceId || string.IsNullOrEmpty(chatDeviceId);
        return !(IsStreamMonitoringLocked && IsStreamMonitoringEnabled);
    }

    /// <summary>
    /// Returns early when the value is unchanged. The lock is not checked here;
    /// RefreshStreamMonitoring applies it on the next device or enable change. The event carries
    /// the current Monitoring device id.
    /// </summary>
    public void UpdateStreamMonitoring(bool isEnabled)
    {
        if (isEnabled == IsStreamMonitoringEnabled) { return; }

        if (isEnabled)
        {
            IsStreamMonitoringEnabled = true;
            EnableStreamMonitoring();
        }
        else
        {
            IsStreamMonitoringEnabled = false;
            DisableStreamMonitoring();
        }

        StreamMonitoringStateChanged?.Invoke(this, new StreamMonitoringStateChangedEventArgs(_streamRedirectionRepository.GetDeviceId(StreamRedirectionId.Monitoring), isEnabled));
    }

    /// <summary>
    /// Recomputes the lock, turns monitoring off if it is locked and enabled, then applies the
    /// resulting state. While monitoring stays enabled, the device stream is restarted on every
    /// refresh.
    /// </summary>
    private void RefreshStreamMonitoring()
    {
        if (!IsStreamMonitoringActivable()) { IsStreamMonitoringEnabled = false; }

        if (IsStreamMonitoringEnabled)
        {
            EnableStreamMonitoring();
        }
        else
        {
            DisableStreamMonitoring();
        }
    }

    private void UpdateStreamMonitoringRepo(bool isEnabled)
    {
        _streamRedirectionRepository.IsStreamMonitoringEnabled = isEnabled;
        _analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(StreamModeStreamMonitoringAnalytics, (!isEnabled).ToString(), isEnabled.ToString()));
    }

    /// <summary>
    /// Clears Monitoring's target and restarts the device stream from the Streaming device to the
    /// Monitoring device. Calling Stop before Start keeps only one device stream running.
    /// </summary>
    private void EnableStreamMonitoring()
    {
        _streamRedirections[StreamRedirectionId.Monitoring].SetTargetDeviceId(string.Empty);
        _deviceStreamRedirection.Stop();
        _deviceStreamRedirection.Start(_streamRedirections[StreamRedirectionId.Streaming].GetDeviceId(), _streamRedirections[StreamRedirectionId.Monitoring].GetDeviceId());
    }

    /// <summary>
    /// Stops the device stream and lets Monitoring reapply its own stream-mode routing.
    /// </summary>
    private void DisableStreamMonitoring()
    {
        _deviceStreamRedirection.Stop();
        _streamRedirections[StreamRedirectionId.Monitoring].ApplyStreamModeRedirection();
    }

    private StreamRedirection GetStreamRedirectionModel(StreamRedirectionId id)
    {
        return _streamRedirections[id].GetStreamRedirectionModel();
    }

    private void SendIsStreamMonitoringLockedToClient()
    {
        var wsPayload = new WebSocketEvent
        {
            Event = SonarEventStreamMonitoringLockStatusUpdate,
            Data = IsStreamMonitoringLocked
        };

        try
        {
            var webSocketPayload = JsonConvert.SerializeObject(wsPayload);
            _webSocketConnectionManager.SendMessage(webSocketPayload);
        }
        catch (Exception e)
        {
            _logger.Error(e, "There was an error trying to send stream monitoring lock status to the frontend");
        }
    }

    /// <summary>
    /// Runs a full reset and then the stream-mode apply. ModeId stays the same and ModeChanged is
    /// not raised.
    /// </summary>
    private void RelaunchRedirections()
    {
        ResetAll();
        ApplyStreamModeRedirections();
    }
    
    /// <summary>
    /// Runs on a background task under _operationLock and logs any exception as a warning. It only
    /// acts for a device that is some stream redirection's device or is a virtual device.
    /// Activation relaunches all redirections, while any other state change only notifies socket
    /// clients.
    /// </summary>
    private void DeviceStateChangedEventHandlerStream(object sender, DeviceStateEventArgs e)
    {
        Task.Run(() =>
        {
            try
            {
                lock (_operationLock)
                {
                    if (ModeId != ModeId.Stream)
                    {
                        return;
                    }

                    //vad or stream audio device
                    var found = _streamRedirections.Keys.Any(r => e.DeviceID == GetStreamRedirectionModel(r)?.DeviceId);
                    // An unknown device gives null here, which the check below treats as not a
                    // virtual device.
                    var isVad = _audioDeviceService.GetAudioDevice(e.DeviceID)?.IsVad;
                    if (found || (isVad.HasValue && isVad.Value))
                    {
                        if (e.State == State.Active)
                        {
                            RelaunchRedirections();
                        }

                        SendSocketNotification();
                    }
                }
            }
            catch (Exception err)
            {
                _logger.Warning(err, "Could not handle device state change");
            }
        });
    }

    /// <summary>
    /// Disables the failed engine redirection. For Chat, Mic and MicCopy it also clears any device
    /// id whose device is no longer active. It then notifies socket clients and raises
    /// RedirectionFailed, and logs any exception instead of throwing.
    /// </summary>
    private void OnStreamRedirectionErrors(RedirectionId redirectionId, RoutingError errorCode)
    {
        if (ModeId != ModeId.Stream)
        {
            return;
        }

        Task.Run(() =>
        {
            try
            {
                _redirectionEngine.SetEnabled(redirectionId, false);

                if (_libRedirectionIds.Contains(redirectionId))
                {
                    ResetDisabledDeviceRedirection(redirectionId);
                }

                SendSocketNotification();
                RedirectionFailed?.Invoke(this, new RedirectionErrorEventArgs(redirectionId, errorCode));
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unable to handle redirection {redirectionId} error");
            }
        }).ConfigureAwait(false);
    }
}
