/*
 * Copies one render role's settings onto the other render roles when linking. Link runs three
 * steps in order: it aligns the classic redirections, asks the fallback service to link its
 * devices, and awaits the keyboard shortcut service's linking. It then packages the three results
 * together with the current enabled flag as LinkAllData. The enabled flag itself is stored by the
 * setting repository, and this class only passes it through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Models.LinkAll;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.KeyboardShortcuts;
using QuaraTix.Services.LinkAll.SettingRepository;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.LinkAll
{
    public class LinkAllService : ILinkAllService
    {
        private readonly ILinkAllSettingRepository _linkAllSettingRepository;
        private readonly IFallbackService _fallbackService;
        private readonly IKeyboardShortcutService _keyboardShortcutService;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly IAudioDevicesInformationService _audioDeviceInfoService;
        
        public LinkAllService(ILinkAllSettingRepository deviceLinkAllSettingRepository,
            IFallbackService fallbackService,
            IKeyboardShortcutService keyboardShortcutService,
            IClassicRedirectionService redirectionService,
            IAudioDevicesInformationService audioDeviceInfoService
        )
        {
            _linkAllSettingRepository = deviceLinkAllSettingRepository ?? throw new ArgumentNullException(nameof(deviceLinkAllSettingRepository));
            _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
            _keyboardShortcutService = keyboardShortcutService ?? throw new ArgumentNullException(nameof(keyboardShortcutService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _audioDeviceInfoService = audioDeviceInfoService ?? throw new ArgumentNullException(nameof(audioDeviceInfoService));
        }

        /// <summary>
        /// Reads and writes go straight to the repository, which persists changes.
        /// </summary>
        public bool IsRenderLinkAllEnabled
        {
            get => _linkAllSettingRepository.IsRenderLinkAllEnabled;
            set => _linkAllSettingRepository.IsRenderLinkAllEnabled = value;
        }

        /// <summary>
        /// The redirection and fallback steps run synchronously before the shortcut step is
        /// awaited. ConfigureAwait(false) lets the rest of the method continue without the original
        /// context.
        /// </summary>
        public async Task<LinkAllData> Link(DeviceRole sourceRole)
        {
            var classicRedirections = LinkRenderRedirections(sourceRole);
            var devices = _fallbackService.Link(sourceRole);
            var keyboardShortcuts = await _keyboardShortcutService.LinkRenderDeviceChangeShortcutsAsync(sourceRole).ConfigureAwait(false);

            return new LinkAllData(IsRenderLinkAllEnabled, classicRedirections, devices, keyboardShortcuts);
        }

        /// <summary>
        /// Returns the redirection service's current redirections in every case. It only changes
        /// them when the source is a render role whose device is known and active.
        /// </summary>
        private IEnumerable<ClassicRedirection> LinkRenderRedirections(DeviceRole sourceRole)
        {
            // Roles outside the render set are not linked, and the redirections come back
            // unchanged.
            if (!VadsRole.RenderRoles.Contains(sourceRole))
            {
                return _redirectionService.ClassicRedirections;
            }

            var deviceId = _redirectionService.GetDeviceId(sourceRole.ToRedirectionId());
            
            // An empty id, or a device the audio info service does not report as active, stops
            // linking. This way other roles are never pointed at an unavailable device.
            if (string.IsNullOrEmpty(deviceId) || _audioDeviceInfoService.GetActiveAudioDevice(deviceId) == null)
            {
                return _redirectionService.ClassicRedirections;
            }

            // Every other render role is pointed at the source's device. For example, if the
            // render roles are A, B and C, and A uses device "d1" while B already uses "d1" and C
            // uses "d2", only C is changed to "d1".
            foreach (var role in VadsRole.RenderRoles.Where(r => r != sourceRole))
            {
                // Skipping roles that already match avoids redundant SetDeviceId calls.
                if (_redirectionService.GetDeviceId(role.ToRedirectionId()) != deviceId)
                {
                    _redirectionService.SetDeviceId(role.ToRedirectionId(), deviceId);
                }
            }

            return _redirectionService.ClassicRedirections;
        }
    }
}
