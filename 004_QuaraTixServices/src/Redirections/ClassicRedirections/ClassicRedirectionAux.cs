/*
 * Binds the redirection to the Aux id with a Render target, so ValidateDeviceId rejects capture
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
    public class ClassicRedirectionAux : ClassicRedirection
    {
        public override RedirectionId Id => RedirectionId.Aux;
        public override DeviceDataFlow TargetDataFlow => DeviceDataFlow.Render;
        public override string AnalyticId => "apoRedirectAudioDeviceAux";

        protected override void SetTargetDeviceId(string deviceId)
        {
            // The engine receives the id as given, while the repository's AEC aux setting under
            // "ChatCapture" gets null turned into empty. When the base class clears the target,
            // both receive an empty string.
            RedirectionEngine.SetOutputDeviceId(RedirectionId.Aux, deviceId);
            AudioRepository.SetAECAuxDeviceId("ChatCapture", deviceId ?? string.Empty);
        }

        public ClassicRedirectionAux(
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
