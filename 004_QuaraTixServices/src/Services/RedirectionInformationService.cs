/*
 * Gives one entry point for reading and writing per-role redirection details, routing each role to
 * the store that holds it. GameFull settings live in the audio repository under Repositories.Game,
 * while ChatFull and ChatMicOnly go through the audio setting service. Running state comes from
 * the stream-processing interop service, except for GameFull and None, which are answered without
 * asking it.
 */
namespace QuaraTix.Services.Services
{
    using System;
    using AudioRepository.Interfaces;
    using Interop.Services.Interfaces;
    using Models.AudioSettings;
    using Models.StreamRedirection;
    using Interfaces;

    public class RedirectionInformationService : IRedirectionInformationService
    {
        private readonly IAudioRepository _audioRepository;
        private readonly IAudioSettingService _audioSettingService;
        private readonly IAudioStreamProcessingInteropService _audioStreamProcessingInteropService;

        public RedirectionInformationService(
            IAudioRepository audioRepository,
            IAudioSettingService audioSettingsService,
            IAudioStreamProcessingInteropService audioStreamProcessingInteropService)
        {
            _audioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
            _audioSettingService = audioSettingsService ?? throw new ArgumentNullException(nameof(audioSettingsService));
            _audioStreamProcessingInteropService =
                    audioStreamProcessingInteropService ?? throw new
                            ArgumentNullException(nameof(audioStreamProcessingInteropService));
        }

        public string GetRedirectionDeviceId(DeviceRole role)
        {
            // None reads as an empty string here, while SetRedirectionDeviceId throws for it; any
            // role not listed throws ArgumentOutOfRangeException.
            return role switch
           {
               DeviceRole.GameFull =>
                       _audioRepository.GetStreamRedirectionDeviceId(Repositories.Game),
               DeviceRole.ChatFull
                       or DeviceRole.ChatMicOnly =>
                       _audioSettingService.GetRedirectionDevice(role),
               DeviceRole.None => string.Empty,
               _ => throw new ArgumentOutOfRangeException(
                       nameof(role),
                       role,
                       "Unhandled device role"),
           };
        }

        public void SetRedirectionDeviceId(DeviceRole role, string deviceId)
        {
            switch (role)
            {
                case DeviceRole.GameFull:
                    // For the game role, a null device ID is stored as an empty string; the chat
                    // roles pass it through unchanged.
                    _audioRepository.SetStreamRedirectionDeviceId(
                        Repositories.Game,
                        deviceId ?? string.Empty);
                    break;
                case DeviceRole.ChatFull:
                case DeviceRole.ChatMicOnly:
                    _audioSettingService.SetRedirectionDevice(role, deviceId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                            nameof(role),
                            role,
                            "Unhandled device role");
            }
        }

        /// <summary>
        /// Roles other than the two chat roles are ignored without error.
        /// </summary>
        public void SetDnnRedirectionDeviceFriendlyName(DeviceRole role, string friendlyName)
        {
            if (role == DeviceRole.ChatFull || role == DeviceRole.ChatMicOnly)
            {
                _audioSettingService.SetRedirectionDeviceFriendlyName(role, friendlyName);
            }
        }

        public string GetDnnRedirectionDeviceFriendlyName(DeviceRole role)
        {
            if (role == DeviceRole.ChatFull || role == DeviceRole.ChatMicOnly)
            {
                return _audioSettingService.GetRedirectionDeviceFriendlyName(role);
            }

            // For example, GameFull returns an empty string here even though it has a redirection
            // device ID.
            return string.Empty;
        }

        public void SetApoRedirectionState(DeviceRole role, bool isEnabled)
        {
            // Only GameFull changes state; every other role is a no-op.
            switch (role)
            {
                case DeviceRole.GameFull:
                    _audioRepository.SetStreamRedirectionState(Repositories.Game, isEnabled);
                    break;
            }
        }

        public bool IsRedirectionRunning(DeviceRole role)
        {
            if (role == DeviceRole.None)
            {
                return false;
            }

            // GameFull is reported as running without consulting the interop service or the state
            // set by SetApoRedirectionState.
            if (role == DeviceRole.GameFull)
            {
                return true;
            }

            // Chat roles are first mapped to their interop Redirection value, and then that
            // redirection's running state is queried.
            var redirection = _audioStreamProcessingInteropService.GetRedirectionForRole(role);

            return _audioStreamProcessingInteropService.IsRunning(redirection);
        }
    }
}
