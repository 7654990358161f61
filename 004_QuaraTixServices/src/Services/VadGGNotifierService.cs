/*
 * Builds a snapshot of the active virtual audio devices, their redirection targets and the current
 * mode, and sends it as a WebSocket status event. A refresh request arriving over the WebSocket
 * triggers a send at any time. Change events from the redirection, default-device and mode
 * services trigger a send only between StartEventMonitoring and StopEventMonitoring. The
 * _monitoringStarted flag keeps those four subscriptions from being added or removed twice.
 */
using System;
using System.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Status;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Models;

namespace QuaraTix.Services.Services;

public class VadGGNotifierService : IVadGGNotifierService
{
    private readonly IGGWebSocketService _ggWebSocketService;
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;
    private readonly ILogger _logger;
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IAudioDevicesInteropService _audioDevicesInteropService;
    private readonly IModeService _modeService;
    private bool _monitoringStarted;
    /// <summary>
    /// A new id for each instance, passed along with the handler when registering for refresh
    /// requests.
    /// </summary>
    private readonly string _refreshSonarStatusEventId = Guid.NewGuid().ToString();

    public VadGGNotifierService(
        IAudioDevicesInformationService audioDevicesInformationService, IGGWebSocketService ggWebSocketService,
        ILogger logger, IClassicRedirectionService redirectionService, IStreamRedirectionService streamRedirectionService,
        IAudioDevicesInteropService audioDeviceInfoInteropService, IModeService modeService)
    {
        _audioDevicesInformationService =
            audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _classicRedirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _streamRedirectionService =
            streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _audioDevicesInteropService = audioDeviceInfoInteropService ??
                                      throw new ArgumentNullException(nameof(audioDeviceInfoInteropService));
        _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));

        // Registered here rather than in StartEventMonitoring, so refresh requests are answered
        // whether or not monitoring is on.
        _ggWebSocketService.RegisterEvent(Constants.WebSocketEvents.EVENT_REFRESH_SONAR_STATUS,
            _refreshSonarStatusEventId,
            OnGgWebSocketRefreshSonarStatusHandler);
    }

    public void StartEventMonitoring()
    {
        using (_logger.TimeAnalysis())
        {
            // Without this guard, a second call would subscribe the same handler again, and each
            // change would then send the status more than once.
            if (!_monitoringStarted)
            {
                _classicRedirectionService.DeviceChanged += DependencyChangedEventHandler;
                _streamRedirectionService.StreamDeviceChanged += DependencyChangedEventHandler;
                _audioDevicesInteropService.DefaultDeviceEvent += DependencyChangedEventHandler;
                _modeService.ModeChanged += DependencyChangedEventHandler;
                _monitoringStarted = true;
            }
        }
    }

    public void StopEventMonitoring()
    {
        using (_logger.TimeAnalysis())
        {
            // Unsubscribes only when subscribed, so calling stop before start, or twice, does
            // nothing.
            if (_monitoringStarted)
            {
                _classicRedirectionService.DeviceChanged -= DependencyChangedEventHandler;
                _streamRedirectionService.StreamDeviceChanged -= DependencyChangedEventHandler;
                _audioDevicesInteropService.DefaultDeviceEvent -= DependencyChangedEventHandler;
                _modeService.ModeChanged -= DependencyChangedEventHandler;
                _monitoringStarted = false;
            }
        }
    }

    /// <summary>
    /// This class only reads the flag to report it in the status. Setting it does not start or stop
    /// monitoring.
    /// </summary>
    public bool IsEnabled { get; set; }


    public AppStatus GetStatus()
    {
        // Centre-role devices are left out. Each other device's role is mapped to a redirection id
        // and its target is looked up. The target is reported only if it resolves to an active
        // device; otherwise the device is still listed, with a null StreamRedirectionDevice.
        var status = _audioDevicesInformationService.GetAudioDevices(null, State.Active)
            .Where(vad => vad.Role != DeviceRole.Centre)
            .Select(vad => new { vad, redirectionDevice = GetRedirectionDeviceId(vad.Role.ToRedirectionId()) })
            .Select(a => new VadStatus
            {
                Id = a.vad.ID,
                DataFlow = a.vad.DataFlow,
                DefaultRole = a.vad.DefaultRole,
                VirtualAudioDevice = a.vad.Role,
                StreamRedirectionDevice = IsDeviceEnabled(a.redirectionDevice) ? a.redirectionDevice : null
            }).ToList();

        return new AppStatus(IsEnabled, _modeService.ModeId, status);
    }

    public void SendStatus()
    {
        using (_logger.TimeAnalysis())
        {
            // Failures while building or sending the status are logged and swallowed, so a
            // change-event handler calling this never throws back into the service that raised the
            // event.
            try
            {
                _ggWebSocketService.SendEvent(Constants.WebSocketEvents.EVENT_SONAR_STATUS, GetStatus());
                _logger.Debug("Sonar status sent");
            }
            catch (Exception e)
            {
                _logger.Error(e, "There was an error trying to send App status event");
            }
        }
    }

    /// <summary>
    /// All four change events share this handler. Sender and arguments are ignored because every
    /// change triggers a full status rebuild.
    /// </summary>
    private void DependencyChangedEventHandler(object sender, EventArgs e)
    {
        SendStatus();
    }

    private void OnGgWebSocketRefreshSonarStatusHandler(object data)
    {
        SendStatus();
    }

    private string GetRedirectionDeviceId(RedirectionId redirectionId)
    {
        // In classic mode, the classic redirection service answers for every role directly.
        if (_modeService.ModeId == ModeId.Classic)
        {
            return _classicRedirectionService.GetDeviceId(redirectionId);
        }

        // Outside classic mode, every device other than media is reported with the game stream's device.
        if (redirectionId != RedirectionId.Media)
        {
            return _streamRedirectionService.GetDeviceId(StreamRedirectionId.Game);
        }

        // Media prefers the Stream redirection and falls back to Media only when Stream gives null
        // or empty. For example, if Stream is empty and Media is set, Media's id is returned.
        var deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Stream);
        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Media);
        }

        return deviceId;
    }

    private bool IsDeviceEnabled(string deviceId)
    {
        // Null or empty ids count as disabled without a lookup. Otherwise the device counts as
        // enabled if GetActiveAudioDevice returns without throwing, and any exception means
        // disabled.
        if (!string.IsNullOrEmpty(deviceId))
        {
            try
            {
                _audioDevicesInformationService.GetActiveAudioDevice(deviceId);
                return true;
            }
            catch (Exception)
            {
            }
        }

        return false;
    }
}
