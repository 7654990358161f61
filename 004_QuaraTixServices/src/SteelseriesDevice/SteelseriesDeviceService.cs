/*
 * Finds audio devices that are both plugged in and named in the quickset service's eligible list,
 * matching by name. The engine builds the plugged devices from the active render and capture
 * endpoints. GetEligibleDevice filters that result by exact name. GetFirstEligibleDevice ranks it
 * by which endpoint ids a device has.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Onboarding;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Quickset;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.SteelseriesDevice
{
    public class SteelseriesDeviceService : ISteelseriesDeviceService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IGGQuicksetService _ggQuicksetService;
        private readonly IEngineCommunicationService _engineCommunicationService;

        public SteelseriesDeviceService(IAudioDevicesInformationService audioDevicesInformationService, IGGQuicksetService ggQuicksetService, IEngineCommunicationService engineCommunicationService)
        {
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _ggQuicksetService = ggQuicksetService ?? throw new ArgumentNullException(nameof(ggQuicksetService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        }

        public SteelSeriesAudioDevice? GetEligibleDevice(string deviceName)
        {
            // Null, empty or whitespace names throw before any device lookup.
            ArgumentException.ThrowIfNullOrWhiteSpace(deviceName);

            // The name match is exact and case-sensitive. If two plugged devices share a name, the
            // first in engine order is returned.
            return GetEligibleDevices()
                .FirstOrDefault(device => device.Name ==  deviceName);
        }

        public SteelSeriesAudioDevice? GetFirstEligibleDevice()
        {
            IEnumerable<SteelSeriesAudioDevice> allElegibleDevices = GetEligibleDevices();

            // The order of preference is a device with both render and capture ids, then render
            // only, then capture only, and null if none match. Each FirstOrDefault re-runs the
            // lazy eligibility filter.
            SteelSeriesAudioDevice? result = allElegibleDevices.FirstOrDefault(d => d.RenderId != null && d.CaptureId != null);

            result ??= allElegibleDevices.FirstOrDefault(d => d.RenderId != null);

            result ??= allElegibleDevices.FirstOrDefault(d => d.CaptureId != null);

            return result;
        }

        public IEnumerable<SteelSeriesAudioDevice> GetEligibleDevices()
        {
            IEnumerable<SteelSeriesAudioDevice> pluggedDevices = GetPluggedSteelSeriesAudioDevices();

            // The names are projected lazily, so Contains walks the eligible list again for every
            // plugged device.
            IEnumerable<string> eligibleDevicesNames = _ggQuicksetService.EligibleDevices
                .Select(eligibleDevice => eligibleDevice.Name);

            return pluggedDevices
                .Where(device => eligibleDevicesNames.Contains(device.Name));
        }

        private IEnumerable<SteelSeriesAudioDevice> GetPluggedSteelSeriesAudioDevices()
        {
            // Only Active endpoints of each data flow are passed to the engine. Disabled or
            // unplugged endpoints are left out of every result.
            var renderDevices = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, State.Active, false, true);
            var captureDevices = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, State.Active, false, true);

            return _engineCommunicationService.GetSteelSeriesAudioDevice(renderDevices, captureDevices);
        }
    }
}
