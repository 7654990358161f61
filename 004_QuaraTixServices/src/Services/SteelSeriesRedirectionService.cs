/*
 * Points audio redirections at a chosen device. Only devices that the engine reports as plugged
 * preferred devices and that are named among the quickset's eligible devices can be chosen.
 * TrySetTargetDevice looks the name up in that filtered set and, depending on the data flow, sets
 * the render side, the capture side or both. The current mode decides which redirection receives
 * the id: Classic goes to the classic redirection service, Stream to the stream redirection
 * service, and any other mode leaves redirections untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class SteelSeriesRedirectionService : ISteelSeriesRedirectionService
    {
        private readonly IModeService _modeService;
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IGGQuicksetService _ggQuicksetService;

        public SteelSeriesRedirectionService(
            IModeService modeService,
            IEngineCommunicationService engineCommunicationService,
            IClassicRedirectionService classicRedirectionService,
            IStreamRedirectionService streamRedirectionService,
            IGGQuicksetService ggQuicksetService)
        {
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _engineCommunicationService = engineCommunicationService ??
                                          throw new ArgumentNullException(nameof(engineCommunicationService));
            _classicRedirectionService = classicRedirectionService ??
                                         throw new ArgumentNullException(nameof(classicRedirectionService));
            _streamRedirectionService =
                streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
            _ggQuicksetService = ggQuicksetService ?? throw new ArgumentNullException(nameof(ggQuicksetService));
        }

        public IEnumerable<SteelSeriesAudioDevice> GetPreferredDevices()
        {
            var pluggedPreferredDevices = _engineCommunicationService.GetPluggedPreferredDevices();
            var eligibleDevicesNames = _ggQuicksetService.EligibleDevices.Select(eligibleDevice => eligibleDevice.Name);
            // Both queries are deferred, so the filter runs and EligibleDevices is read again each
            // time the result is enumerated. Names are matched by exact, case-sensitive equality.
            return pluggedPreferredDevices.Where(device => eligibleDevicesNames.Contains(device.Name));
        }

        public bool TrySetTargetDevice(string deviceName, DeviceDataFlow dataflow)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(deviceName);
            // The first device whose name is exactly equal wins. A name missing from the filtered
            // set returns false and changes nothing.
            var device = GetPreferredDevices().FirstOrDefault(device => device.Name == deviceName);
            if (device != null)
            {
                SetRedirections(device, dataflow);
                return true;
            }

            return false;
        }

        private void SetRedirections(SteelSeriesAudioDevice device, DeviceDataFlow dataflow)
        {
            // A data flow outside these three cases sets nothing, yet TrySetTargetDevice still
            // returns true.
            switch (dataflow)
            {
                case DeviceDataFlow.Render:
                    SetRenderRedirections(device.RenderId);
                    return;
                case DeviceDataFlow.Capture:
                    SetCaptureRedirections(device.CaptureId);
                    return;
                case DeviceDataFlow.All:
                    SetRenderRedirections(device.RenderId);
                    SetCaptureRedirections(device.CaptureId);
                    return;
            }
        }

        private void SetRenderRedirections(string deviceId)
        {
            // In Classic mode one call covers all render redirections, whereas Stream mode sets
            // only the Media redirection.
            if (_modeService.ModeId == ModeId.Classic)
            {
                _classicRedirectionService.SetRenderRedirectionsDeviceId(deviceId);
            }
            else if (_modeService.ModeId == ModeId.Stream)
            {
                _streamRedirectionService.SetDeviceId(StreamRedirectionId.Media, deviceId);
            }
        }

        private void SetCaptureRedirections(string deviceId)
        {
            // Capture always maps to the chat redirection, whichever of the two modes is active.
            if (_modeService.ModeId == ModeId.Classic)
            {
                _classicRedirectionService.SetDeviceId(RedirectionId.Chat, deviceId);
            }
            else if (_modeService.ModeId == ModeId.Stream)
            {
                _streamRedirectionService.SetDeviceId(StreamRedirectionId.Chat, deviceId);
            }
        }
    }
}
