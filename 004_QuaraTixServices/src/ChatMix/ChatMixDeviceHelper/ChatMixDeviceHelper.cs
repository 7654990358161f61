/*
 * Works out which audio devices carry game and chat audio for the current mode, and tells
 * listeners when that answer may have changed. The constructor subscribes to four sources. Classic
 * and stream redirection changes are forwarded only when the mode matches and the redirection is
 * one the device lookup reads, while engine device-metadata updates and mode changes are always
 * forwarded. All of them raise the single DeviceOrDependencyChanged event, which carries no data,
 * so a listener must query GetAudioDeviceIds or GetChatAudioDevice again to learn the new devices.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using System.Collections.Generic;

namespace QuaraTix.Services.ChatMix.ChatMixDeviceHelper
{
    /// <summary>
    /// A helper around a set of services to determine the chat audio device.
    /// </summary>
    public class ChatMixDeviceHelper : IChatMixDeviceHelper
    {
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IModeService _modeService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;

        public event EventHandler? DeviceOrDependencyChanged;

        public ChatMixDeviceHelper(
            IClassicRedirectionService clasicRedirectionService,
            IStreamRedirectionService streamRedirectionService,
            IEngineCommunicationService engineCommunicationService,
            IModeService modeService,
            IAudioDevicesInformationService audioDevicesInformationService)
        {
            _classicRedirectionService = clasicRedirectionService ?? throw new ArgumentNullException(nameof(clasicRedirectionService));
            _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));

            _classicRedirectionService.DeviceChanged += this.OnClassicRedirectionDeviceChanged;
            _streamRedirectionService.StreamDeviceChanged += this.OnStreamRedirectionDeviceChanged;
            _engineCommunicationService.EngineMmDevicesMetadataListUpdated += this.OnDependencyChanged;
            _modeService.ModeChanged += this.OnDependencyChanged;
        }

        /// <summary>
        /// Classic changes matter only in Classic mode, and only for the Communication (chat) and
        /// Default (game) redirections, the two that GetAudioDeviceIds reads in that mode.
        /// </summary>
        private void OnClassicRedirectionDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            if ((_modeService.ModeId == ModeId.Classic) && (e.Id is RedirectionId.Communication or RedirectionId.Default))
            {
                DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors the classic filter for Stream mode, where Stream and Monitor are the
        /// redirections GetAudioDeviceIds reads.
        /// </summary>
        private void OnStreamRedirectionDeviceChanged(object? sender, StreamRedirectionDeviceChangedEventArgs e)
        {
            if ((_modeService.ModeId == ModeId.Stream) && (e.StreamRedirectionId is StreamRedirectionId.Stream or StreamRedirectionId.Monitor) )
            {
                DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shared by the engine metadata event and the mode event. A mode change always notifies
        /// because it switches which redirections GetAudioDeviceIds uses.
        /// </summary>
        private void OnDependencyChanged(object? sender, EventArgs e)
        {
            DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public AudioDevice? GetChatAudioDevice()
        {
            // Reads the classic Communication redirection whatever the current mode. It returns
            // null when that id is null or empty, and otherwise whatever the device service gives
            // for the id.
            AudioDevice? audioDevice = null;
            var communicationDeviceId = _classicRedirectionService.GetDeviceId(RedirectionId.Communication);
            if (!string.IsNullOrEmpty(communicationDeviceId))
            {
                audioDevice = _audioDevicesInformationService.GetAudioDevice(communicationDeviceId);
            }

            return audioDevice;
        }

        /// <inheritdoc/>
        public (string gameDeviceId, string chatDeviceId, bool isMonitorDevice) GetAudioDeviceIds()
        {
            // Any mode other than Classic is handled as Stream mode below.
            if (_modeService.ModeId == ModeId.Classic)
            {
                var gameDeviceId = _classicRedirectionService.GetDeviceId(RedirectionId.Default);
                var chatDeviceId = _classicRedirectionService.GetDeviceId(RedirectionId.Communication);

                return (gameDeviceId, chatDeviceId, false);
            }

            // Stream mode.
            var stream = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Stream);
            var isMonitorDevice = false;

            // Stream mode uses one device for both game and chat. With no Stream device, the
            // Monitor device is used and flagged: Stream empty and Monitor "m1" returns ("m1",
            // "m1", true). If Monitor is also unset, both ids are empty but the flag is still
            // true.
            if (string.IsNullOrEmpty(stream))
            {
                stream = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Monitor) ?? string.Empty;
                isMonitorDevice = true;
            }

            return (stream, stream, isMonitorDevice);
        }

        /// <inheritdoc/>
        public IEnumerable<Feature> GetDeviceFeatures(string deviceId) => _engineCommunicationService.GetDeviceFeatures(deviceId);
    }
}
