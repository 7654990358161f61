/*
 * Decides whether to show a snoozable alert in stream mode, and which device it names. It compares
 * the eligible devices with the devices that the monitoring and mic stream redirections currently
 * target.
 */
using System;
using System.Linq;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.SnoozableAlert;
using QuaraTix.Services.SteelseriesDevice;
using QuaraTix.Services.Redirections;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SnoozableAlert;

namespace QuaraTix.Services.SnoozableAlert.TargetDeviceSnoozableAlertProvider
{
    public class StreamTargetDeviceSnoozableAlertProvider : ITargetDeviceSnoozableAlertProvider
    {
        private readonly ISteelseriesDeviceService _steelSeriesDeviceService;
        private readonly IStreamRedirectionService _streamRedirectionService;

        public ModeId Mode => ModeId.Stream;

        public StreamTargetDeviceSnoozableAlertProvider(ISteelseriesDeviceService steelseriesDeviceService,
            IStreamRedirectionService streamRedirectionService)
        {
            _steelSeriesDeviceService = steelseriesDeviceService ?? throw new ArgumentNullException(nameof(steelseriesDeviceService));
            _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        }

        public TargetDeviceSnoozableAlert GetTargetDeviceSnoozableAlert()
        {
            // Built into a list once, so the count check, the indexing and FindAll all read the
            // same snapshot.
            var eligibleDevices = _steelSeriesDeviceService.GetEligibleDevices().ToList();
            if (eligibleDevices.Count == 0)
            {
                return new TargetDeviceSnoozableAlert() { ShouldShow = false };
            }

            var monitorDeviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Monitoring);
            var micDeviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Mic);

            // FindAll keeps list order, so matchingDevices[0] is the earliest matching eligible
            // device; a device matching both ids counts once.
            var matchingDevices = eligibleDevices.FindAll(d =>
                d.RenderId == monitorDeviceId ||
                d.CaptureId == micDeviceId
            );

            // No match shows the first eligible device; one device matching only one id shows it;
            // one matching both hides it; two matches show the first; three or more hide it.
            return matchingDevices.Count switch
            {
                0 => new TargetDeviceSnoozableAlert() { ShouldShow = true, Device = eligibleDevices[0] },
                1 => new TargetDeviceSnoozableAlert() { ShouldShow = IsDevicePartiallyUsed(matchingDevices[0], monitorDeviceId, micDeviceId), Device= matchingDevices[0] },
                2 => new TargetDeviceSnoozableAlert() { ShouldShow = true, Device= matchingDevices[0] },
                _ => new TargetDeviceSnoozableAlert() { ShouldShow = false },
            };
        }

        private static bool IsDevicePartiallyUsed(SteelSeriesAudioDevice device, string monitorDeviceId, string micDeviceId)
        {
            // True when either id differs from its redirection target; for example, a RenderId
            // equal to the monitoring id with a different CaptureId gives true.
            return device.RenderId != monitorDeviceId || device.CaptureId != micDeviceId;
        }
    }
}
