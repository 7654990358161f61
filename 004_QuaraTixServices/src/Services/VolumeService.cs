/*
 * Reads and sets volumes for the devices used by classic redirections and pushes the full volume
 * list to web socket clients. The constructor subscribes to device volume changes and redirection
 * device changes. When either event concerns a redirection device, it triggers
 * SendDeviceVolumesToClient, which rebuilds the list through GetDeviceVolumes and sends it as JSON
 * under a fixed event name. Only devices referenced by a classic redirection can be read or set.
 */
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Models.Volumes.Socket;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;

namespace QuaraTix.Services.Services;

public class VolumeService : IVolumeService
{
    private const string SonarEventDeviceVolumesUpdate = "SONAR_EVENT_DEVICE_VOLUMES_UPDATE";
    private readonly IAudioDevicesInteropService _audioDevicesInteropService;
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly ILogger _logger;

    public VolumeService(
        IAudioDevicesInteropService audioDevicesInteropService,
        IAudioDevicesInformationService audioDevicesInformationService,
        IClassicRedirectionService classicRedirectionService,
        IWebSocketConnectionManager webSocketConnectionManager,
        ILogger logger)
    {
        _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
        _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _audioDevicesInteropService.VolumeChanged += VolumeChangedEventHandler;
        _classicRedirectionService.DeviceChanged += RedirectionDeviceChangedEventHandler;
    }

    public List<DeviceVolume> GetDeviceVolumes()
    {
        // Redirections without a device id are skipped and shared ids are reported once, so two
        // redirections on one device yield one entry.
        IEnumerable<string> devicesIds = _classicRedirectionService.ClassicRedirections
            .Where(redirection => !string.IsNullOrEmpty(redirection.DeviceId))
            .Select(redirection => redirection.DeviceId!)
            .Distinct();

        try
        {
            // A device id that no longer resolves to an audio device is reported with volume 0
            // rather than dropped. Any exception is logged and rethrown to the caller.
            return devicesIds
                .Select(deviceId => (deviceId, audioDevice: _audioDevicesInformationService.GetAudioDevice(deviceId)))
                .Select(a => (a.deviceId, a.audioDevice, volume: a.audioDevice is null ? 0 : _audioDevicesInteropService.GetDeviceVolume(a.audioDevice)))
                .Select(a => new DeviceVolume(a.deviceId, a.volume))
                .ToList();
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to get device volumes data");
            throw;
        }
    }

    public float SetDeviceVolume(string deviceId, float volume)
    {
        // An unknown id throws ArgumentException inside GetAudioDevice. A known id that resolves
        // to no device then throws ArgumentNullException on the next line.
        AudioDevice? device = GetAudioDevice(deviceId);
        ArgumentNullException.ThrowIfNull(device);

        // Out-of-range requests are clamped, not rejected: 1.4 is set as 1 and -0.2 as 0. The
        // returned value tells the caller what was applied.
        float clampedVolume = ClampVolume(volume);
        _audioDevicesInteropService.SetDeviceVolume(device, clampedVolume);
        return clampedVolume;
    }

    private void RedirectionDeviceChangedEventHandler(object? sender, ClassicRedirectionDeviceChangedEventArgs? e)
    {
        // Only a change to a non-empty device id triggers a broadcast, so clearing a redirection's
        // device sends nothing.
        if (!string.IsNullOrEmpty(e?.NewDeviceId))
        {
            SendDeviceVolumesToClient();
        }
    }

    private void VolumeChangedEventHandler(object? sender, AudioDeviceVolumeEventArgs? e)
    {
        // Volume changes on devices that no classic redirection uses are ignored.
        if (e is not null && _classicRedirectionService.ClassicRedirections.Any(r => r.DeviceId == e.Id))
        {
            SendDeviceVolumesToClient();
        }
    }

    private AudioDevice? GetAudioDevice(string deviceId)
    {
        if (!_classicRedirectionService.ClassicRedirections.Any(r => r.DeviceId == deviceId))
        {
            throw new ArgumentException($"Unknown audio device '{deviceId}'", nameof(deviceId));
        }

        return _audioDevicesInformationService.GetAudioDevice(deviceId);
    }

    /// <summary>
    /// Errors are logged and swallowed here because this runs from event handlers, so a failed read
    /// or send does not propagate back to whoever raised the event.
    /// </summary>
    private void SendDeviceVolumesToClient()
    {
        try
        {
            var @event = new WebSocketEvent
            {
                Event = SonarEventDeviceVolumesUpdate,
                Data = GetDeviceVolumes()
            };

            _webSocketConnectionManager.SendMessage(JsonConvert.SerializeObject(@event));
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to send device volumes to the client");
        }
    }

    private static float ClampVolume(float volume) => Math.Clamp(volume, 0, 1);
}
