/*
 * Binds the redirection to the Mic id with a Capture target, so ValidateDeviceId rejects render
 * devices. The target is written as the engine's input device rather than an output. Each time it
 * is set, a keep-alive device for Mic is also chosen: the first active capture device with the
 * ChatCapture role.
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
    public class ClassicRedirectionMic : ClassicRedirection
    {
        public override RedirectionId Id => RedirectionId.Mic;
        public override DeviceDataFlow TargetDataFlow => DeviceDataFlow.Capture;
        public override string AnalyticId => "apoRedirectAudioDeviceChatCapture";

        protected override void SetTargetDeviceId(string deviceId)
        {
            RedirectionEngine.SetInputDeviceId(RedirectionId.Mic, deviceId);
            // The keep-alive id does not depend on deviceId. It is looked up again on every call,
            // including when the target is cleared.
            var vadDeviceId = GetVadDeviceId(DeviceRole.ChatCapture, DeviceDataFlow.Capture);
            // Stays empty unless a ChatCapture-role device was found and the service still reports
            // it active.
            RedirectionEngine.SetKeepAliveDeviceId(RedirectionId.Mic, !string.IsNullOrEmpty(vadDeviceId) && AudioDevicesInformationService.GetActiveAudioDevice(vadDeviceId) != null ? vadDeviceId : string.Empty);
        }

        private string GetVadDeviceId(DeviceRole role, DeviceDataFlow dataFlow)
        {
            // Takes the first match in the order the service returns the devices. When no device
            // has the role, the id is empty.
            var vads = AudioDevicesInformationService.GetAudioDevices(dataFlow, State.Active, true, false).FindAll(vad => vad.Role == role);
            return vads.Count == 0 ? string.Empty : vads[0].ID;
        }

        public ClassicRedirectionMic(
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
