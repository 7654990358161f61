/*
 * Sets up the mic-recorder stream redirection. From the render devices reported by the device
 * information service, it takes the ChatFull device's redirection target as the output and the
 * ChatMicOnly device as the input, and passes both IDs to the interop service under
 * Redirection.MicRecorder. Start and Stop only forward to the interop service for that same
 * redirection and never call SetRedirection themselves, so devices are chosen only through a
 * separate SetRedirection call. Each failed lookup logs a warning and returns before either device
 * is set, so the interop service is never given only one of the two.
 */
using System;
using System.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.MicRecorder
{
    public class MicRecorderRedirectionService : IMicRecorderRedirectionService
    {
        private readonly ILogger _logger;
        private readonly IAudioStreamProcessingInteropService _audioStreamProcessingInteropService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction rather than on first use.
        /// </summary>
        public MicRecorderRedirectionService(
            ILogger logger,
            IAudioStreamProcessingInteropService audioStreamProcessingInteropService,
            IAudioDevicesInformationService audioDevicesInformationService
        )
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _audioStreamProcessingInteropService = audioStreamProcessingInteropService ??
                                                   throw new ArgumentNullException(
                                                       nameof(audioStreamProcessingInteropService));
            _audioDevicesInformationService = audioDevicesInformationService ??
                                              throw new ArgumentNullException(
                                                  nameof(audioDevicesInformationService));
        }

        public void SetRedirection()
        {
            var devices = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render);
            if (devices == null)
            {
                _logger.Warning("Cannot set mic monitoring redirection, no render VAD found");
                return;
            }
            
            // FirstOrDefault takes the first match, so if several render devices report ChatFull,
            // only the first is used.
            var chatVad = devices.FirstOrDefault(x => x.Role == DeviceRole.ChatFull);

            if (chatVad == null)
            {
                _logger.Warning("Cannot set mic monitoring, chat render VAD not found");
                return;
            }
            
            var outputDevice = chatVad.StreamRedirectionDevice;
            if (outputDevice == null)
            {
                _logger.Warning("Cannot set mic monitoring, no chat render redirection device found");
                return;
            }

            var chatVadMic = devices.FirstOrDefault(x => x.Role == DeviceRole.ChatMicOnly);
            if (chatVadMic == null) {
                _logger.Warning("Cannot set mic monitoring, chat render VAD not found");
                return;
            }

            // Both devices come from the same render-flow list fetched above; the input takes the
            // ChatMicOnly device's own ID, not its redirection device.
            _audioStreamProcessingInteropService.SetInputDevice(Redirection.MicRecorder, chatVadMic.ID);
            _audioStreamProcessingInteropService.SetOutputDevice(Redirection.MicRecorder, outputDevice.ID);
        }

        public void Start()
        {
            _audioStreamProcessingInteropService.Start(Redirection.MicRecorder);
        }

        public void Stop()
        {
            _audioStreamProcessingInteropService.Stop(Redirection.MicRecorder);
        }
    }
}
