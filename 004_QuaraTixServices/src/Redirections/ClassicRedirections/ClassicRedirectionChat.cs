/*
 * Binds the redirection to the Chat id with a Render target. Setting its target also points the
 * MicPlayer engine entry at the same device, so both outputs follow one setting.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Redirections.RedirectionEngines;

namespace QuaraTix.Services.Redirections.ClassicRedirections
{
    public class ClassicRedirectionChat : ClassicRedirection
    {
        public override RedirectionId Id => RedirectionId.Chat;
        public override DeviceDataFlow TargetDataFlow => DeviceDataFlow.Render;
        public override string AnalyticId => "apoRedirectAudioDeviceChatRender";

        protected override void SetTargetDeviceId(string deviceId)
        {
            RedirectionEngine.SetOutputDeviceId(RedirectionId.Chat, deviceId);
            AudioRepository.SetAECChatRenderDeviceId("ChatCapture", deviceId ?? string.Empty);
            // Runs after the Chat entries are written, so MicPlayer's output always matches the
            // chat render target, including when the target is cleared.
            SetMicPlayerDeviceId(deviceId);
        }

        private void SetMicPlayerDeviceId(string deviceId)
        {
            RedirectionEngine.SetOutputDeviceId(RedirectionId.MicPlayer, deviceId ?? string.Empty);
            // This only warns. If MicPlayer is enabled when the target is cleared, it stays
            // enabled with no output device.
            if (RedirectionEngine.IsEnabled(RedirectionId.MicPlayer) && string.IsNullOrEmpty(deviceId))
            {
                Logger.Warning("Cannot continue mic recorder redirection without device");
            }
        }

        public ClassicRedirectionChat(
            IAudioDevicesInformationService audioDevicesInformationService,
            IAnalyticsService analyticsService,
            IRedirectionEngine redirectionEngine,
            IAudioRepository audioRepository,
            ILogger logger)
            : base(audioDevicesInformationService, analyticsService, redirectionEngine, audioRepository, logger)
        {
        }
    }
}
