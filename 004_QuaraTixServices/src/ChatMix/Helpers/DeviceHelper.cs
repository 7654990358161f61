/*
 * Tells the chat-mix service which audio devices the current mode uses and when that may have
 * changed. In classic mode the game and chat redirections are read directly. In any other mode a
 * single device serves as both: the monitoring output, or failing that the streaming output, which
 * is then flagged as a fallback. Redirection, engine device-list and mode changes are funnelled
 * into one DeviceOrDependencyChanged event, filtered so that only redirections relevant to the
 * active mode raise it.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.ChatMix.Helpers
{
    public class DeviceHelper : IDeviceHelper
    {
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IModeService _modeService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;

        /// <summary>
        /// Carries no details; subscribers query the device ids again themselves.
        /// </summary>
        public event EventHandler? DeviceOrDependencyChanged;

        public DeviceHelper(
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

            _classicRedirectionService.DeviceChanged += OnClassicRedirectionDeviceChanged;
            _streamRedirectionService.StreamDeviceChanged += OnStreamRedirectionDeviceChanged;
            // Engine device metadata changes and mode changes always raise the event, since either
            // can change device features or which redirections apply.
            _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnDependencyChanged;
            _modeService.ModeChanged += OnDependencyChanged;
        }

        private void OnClassicRedirectionDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            // The is-pattern binds tighter than &&, so this reads as Classic mode and an id of
            // Game or Chat; other redirections and other modes are ignored.
            var application = _modeService.ModeId == ModeId.Classic &&
                e.Id is RedirectionId.Game or RedirectionId.Chat;

            if (application)
            {
                DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnStreamRedirectionDeviceChanged(object? sender, StreamRedirectionDeviceChangedEventArgs e)
        {
            // Stream-mode counterpart: only Streaming and Monitoring matter, matching the ids that
            // GetAudioDeviceIds reads in that mode.
            var application = _modeService.ModeId == ModeId.Stream &&
                e.StreamRedirectionId is StreamRedirectionId.Streaming or StreamRedirectionId.Monitoring;

            if (application)
            {
                DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnDependencyChanged(object? sender, EventArgs e)
            => DeviceOrDependencyChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Always uses the classic chat redirection, whatever the mode, and returns null when no
        /// chat device id is set.
        /// </summary>
        public AudioDevice? GetChatAudioDevice()
        {
            AudioDevice? result = null;
            var chatDeviceId = _classicRedirectionService.GetDeviceId(RedirectionId.Chat);

            if (!string.IsNullOrEmpty(chatDeviceId))
            {
                result = _audioDevicesInformationService.GetAudioDevice(chatDeviceId);
            }

            return result;
        }

        /// <summary>
        /// Only Classic is tested here; every other mode takes the stream path below.
        /// </summary>
        public (string GameDeviceId, string ChatDeviceId, bool IsFallback) GetAudioDeviceIds()
        {
            if (_modeService.ModeId == ModeId.Classic)
            {
                return (
                    GameDeviceId: _classicRedirectionService.GetDeviceId(RedirectionId.Game),
                    ChatDeviceId: _classicRedirectionService.GetDeviceId(RedirectionId.Chat),
                    IsFallback: false);
            }

            var gameDeviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Monitoring);
            var isGameFallback = false;

            // A null or empty monitoring id falls back to the streaming device. If that is null
            // too, an empty string is returned so callers can safely check Length.
            if (string.IsNullOrEmpty(gameDeviceId))
            {
                gameDeviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming) ?? string.Empty;
                isGameFallback = true;
            }

            // Both ids are the same on this path, so the chat-mix service never sees different
            // devices in stream mode.
            return (GameDeviceId: gameDeviceId, ChatDeviceId: gameDeviceId, IsFallback: isGameFallback);
        }

        public IEnumerable<Feature> GetDeviceFeatures(string deviceId)
            => _engineCommunicationService.GetDeviceFeatures(deviceId);
    }
}
