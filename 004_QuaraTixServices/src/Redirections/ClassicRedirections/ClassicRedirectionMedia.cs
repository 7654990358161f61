/*
 * Binds the redirection to the Media id with a Render target, so ValidateDeviceId rejects capture
 * devices, and reports target changes under its own analytics key.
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
    public class ClassicRedirectionMedia : ClassicRedirection
    {
        public override RedirectionId Id => RedirectionId.Media;
        public override DeviceDataFlow TargetDataFlow => DeviceDataFlow.Render;
        public override string AnalyticId => "apoRedirectAudioDeviceMedia";

        protected override void SetTargetDeviceId(string deviceId)
        {
            RedirectionEngine.SetOutputDeviceId(RedirectionId.Media, deviceId);
            // The engine receives the id as given, while the repository's AEC media setting under
            // "ChatCapture" gets null turned into empty. Clearing from the base class sends empty
            // to both.
            AudioRepository.SetAECMediaDeviceId("ChatCapture", deviceId ?? string.Empty);
        }

        public ClassicRedirectionMedia(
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
