/*
 * Links render settings across roles. Given a source role, it makes the other render roles follow
 * that role's redirection device, asks the fallback service to link, and has the keyboard shortcut
 * service copy the source's render device-change shortcuts. Link runs these three steps in that
 * order and packs their results, together with the link-all flag, into one LinkAllData. The
 * link-all flag lives in the setting repository and is only passed through here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Models.LinkAll;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.LinkAll.SettingRepository;

namespace QuaraTix.Services.Services
{
    public class LinkAllService : ILinkAllService
    {
        private readonly ILinkAllSettingRepository _linkAllSettingRepository;
        private readonly IFallbackService _fallbackService;
        private readonly IKeyboardShortcutService _keyboardShortcutService;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly IAudioDevicesInformationService _audioDeviceInfoService;

        public LinkAllService(
            ILinkAllSettingRepository deviceLinkAllSettingRepository,
            IFallbackService fallbackService,
            IKeyboardShortcutService keyboardShortcutService,
            IClassicRedirectionService redirectionService,
            IAudioDevicesInformationService audioDeviceInfoService)
        {
            _linkAllSettingRepository = deviceLinkAllSettingRepository ?? throw new ArgumentNullException(nameof(deviceLinkAllSettingRepository));
            _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
            _keyboardShortcutService = keyboardShortcutService ?? throw new ArgumentNullException(nameof(keyboardShortcutService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _audioDeviceInfoService = audioDeviceInfoService ?? throw new ArgumentNullException(nameof(audioDeviceInfoService));
        }

        public bool IsRenderLinkAllEnabled
        {
            get => _linkAllSettingRepository.IsRenderLinkAllEnabled;
            set => _linkAllSettingRepository.IsRenderLinkAllEnabled = value;
        }

        public async Task<LinkAllData> Link(DeviceRole sourceRole)
        {
            // Redirections are linked before the fallback and shortcut steps, and each step
            // returns its current state even when it changes nothing.
            var classicRedirections = LinkRenderRedirections(sourceRole);
            var devices = _fallbackService.Link(sourceRole);
            var shortcuts = await _keyboardShortcutService.LinkRenderDeviceChangeShortcutsAsync(sourceRole).ConfigureAwait(false);

            // IsRenderLinkAllEnabled is read only when the result is built; Link does not check it
            // before linking.
            return new LinkAllData(IsRenderLinkAllEnabled, classicRedirections, devices, shortcuts);
        }

        private IEnumerable<ClassicRedirection> LinkRenderRedirections(DeviceRole sourceRole)
        {
            var sourceIsNotRenderDevice = !VadsRole.RenderRoles.Contains(sourceRole);

            if (sourceIsNotRenderDevice)
            {
                return _redirectionService.ClassicRedirections;
            }

            var sourceId = _redirectionService.GetDeviceId(sourceRole.ToRedirectionId());
            // A source with no device id, or whose device is not found as an active audio device,
            // leaves every redirection unchanged.
            var sourceDeviceIdIsNotSet = string.IsNullOrEmpty(sourceId) || _audioDeviceInfoService.GetActiveAudioDevice(sourceId) == null;

            if (sourceDeviceIdIsNotSet)
            {
                return _redirectionService.ClassicRedirections;
            }

            var otherRoles = VadsRole.RenderRoles.Where(r => r != sourceRole);

            // Only roles whose device differs are written; with three render roles where one other
            // role already uses the source device, one SetDeviceId call is made.
            foreach (var role in otherRoles)
            {
                if (_redirectionService.GetDeviceId(role.ToRedirectionId()) != sourceId)
                {
                    _redirectionService.SetDeviceId(role.ToRedirectionId(), sourceId);
                }
            }

            // The redirections are read after the writes, so the result includes them.
            return _redirectionService.ClassicRedirections;
        }
    }
}
