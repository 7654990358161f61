/*
 * Reads and sets the volume of the audio devices used by classic redirections, and pushes the full
 * volume list to websocket clients whenever it may have changed. The constructor subscribes to
 * device volume changes and to redirection device changes. Either handler rebuilds the list
 * through GetDeviceVolumes and sends it as one serialized message. SetDeviceVolume accepts only
 * devices that a classic redirection points at and clamps the level to 0..1.
 */
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Volume.Repository;
using QuaraTix.Models.Volumes.Socket;
using WebSocketMessage = QuaraTix.Services.GGWebSocket.Sockets.Models.WebSocketEvent;

namespace QuaraTix.Services.Volume
{
    public class VolumeService : IVolumeService
    {
        private const string SonarEventDeviceVolumesUpdate = "SONAR_EVENT_DEVICE_VOLUMES_UPDATE";
        private readonly IAudioDevicesInteropService _audioDevicesInteropService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly ILogger _logger;

        public VolumeService(IAudioDevicesInteropService audioDevicesInteropService,
            IAudioDevicesInformationService audioDevicesInformationService,
            IClassicRedirectionService classicRedirectionService,
            IWebSocketConnectionManager webSocketConnectionManager,
            ILogger logger)
        {
            _audioDevicesInteropService = audioDevicesInteropService ??
                                          throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _audioDevicesInformationService = audioDevicesInformationService ??
                                          throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _classicRedirectionService = classicRedirectionService ??
                                         throw new ArgumentNullException(nameof(classicRedirectionService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _audioDevicesInteropService.VolumeChanged += VolumeChangedEventHandler;
            _classicRedirectionService.DeviceChanged += RedirectionDeviceChangedEventHandler;
        }

        /// <summary>
        /// Several redirections can share a device, so ids are de-duplicated and empty ids skipped.
        /// A device that the information service cannot find is reported with volume 0 rather than
        /// left out. deviceIds is a deferred query, so the redirections are enumerated only at
        /// ToList, inside the try.
        /// </summary>
        public List<DeviceVolume> GetDeviceVolumes()
        {
            var deviceIds = _classicRedirectionService.ClassicRedirections
                .Where(redirection => !string.IsNullOrEmpty(redirection.DeviceId))
                .Select(redirection => redirection.DeviceId).Distinct();

            try
            {
                return deviceIds
                    .Select(deviceId => new
                        { deviceId, audioDevice = _audioDevicesInformationService.GetAudioDevice(deviceId) })
                    .Select(a => new { a, volume = a.audioDevice != null ? _audioDevicesInteropService.GetDeviceVolume(a.audioDevice) : 0f })
                    .Select(a => new DeviceVolume(a.a.deviceId, a.volume)).ToList();
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so callers still see it; when the caller
                // is SendDeviceVolumesToClient, it is logged a second time there.
                _logger.Error(e, "Failed to get device volumes data");
                throw;
            }
        }

        /// <summary>
        /// An id not used by any classic redirection throws ArgumentException, and a known id with
        /// no resolvable device throws ArgumentNullException. The clamped level is what gets
        /// applied and returned, so 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public float SetDeviceVolume(string deviceId, float volume)
        {
            var device = GetAudioDevice(deviceId);
            ArgumentNullException.ThrowIfNull(device);

            var volumeClamped = ClampVolume(volume);

            _audioDevicesInteropService.SetDeviceVolume(device, volumeClamped);
            return volumeClamped;
        }

        private void RedirectionDeviceChangedEventHandler(object sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            // A redirection moved to no device sends nothing.
            if (!string.IsNullOrEmpty(e?.NewDeviceId))
            {
                SendDeviceVolumesToClient();
            }
        }

        private void VolumeChangedEventHandler(object sender, AudioDeviceVolumeEventArgs e)
        {
            // Volume changes on devices outside the classic redirections are ignored.
            if (e != null && _classicRedirectionService.ClassicRedirections.Any(r => r.DeviceId == e.Id))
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

        private void SendDeviceVolumesToClient()
        {
            // Any failure, including one rethrown by GetDeviceVolumes, is logged and swallowed, so
            // the event handlers that call this never throw back into the raising service.
            try
            {
                var eventData = new WebSocketMessage
                {
                    Event = SonarEventDeviceVolumesUpdate,
                    Data = GetDeviceVolumes()
                };
                _webSocketConnectionManager.SendMessage(JsonConvert.SerializeObject(eventData));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send device volumes to the client");
            }
        }

        private static float ClampVolume(float volume)
        {
            return Math.Clamp(volume, 0f, 1f);
        }
    }
}
