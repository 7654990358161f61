/*
 * Queries audio devices through the interop service and enriches each one with a firmware-update
 * flag taken from the device metadata service. Device lists can be narrowed by data flow, by
 * state, and by whether a device has a role. A device with a role is what this code calls virtual.
 * Single lookups either return the device or null, with an optional check that the device is
 * active.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.Services
{
    public class AudioDevicesInformationService : IAudioDevicesInformationService
    {
        private readonly IAudioDevicesInteropService _audioDevicesInteropService;
        private readonly IDeviceMetadataService _deviceMetadataService;

        private readonly ILogger _logger;

        public AudioDevicesInformationService(IAudioDevicesInteropService audioDevicesInteropService, IDeviceMetadataService audioDeviceMetadataService, ILogger logger)
        {
            this._audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
            this._deviceMetadataService = audioDeviceMetadataService ?? throw new ArgumentNullException(nameof(audioDeviceMetadataService));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A null deviceDataFlow lists all flows. The filter keeps everything when both flags are
        /// false, only devices with a role when onlySteelSeriesVad is true, and only devices
        /// without a role when removeSteelSeriesVad is true. The flag conflict is checked after the
        /// interop call, so that call still runs before the exception.
        /// </summary>
        public List<AudioDevice> GetAudioDevices(DeviceDataFlow? deviceDataFlow, State state, bool onlySteelSeriesVad, bool removeSteelSeriesVad)
        {
            using (_logger.TimeAnalysis())
            {
                var audioDeviceList = (deviceDataFlow != null) ? 
                    _audioDevicesInteropService.GetAudioDeviceList(state, deviceDataFlow.Value) :
                    _audioDevicesInteropService.GetAudioDeviceList(state);

                if (onlySteelSeriesVad && removeSteelSeriesVad)
                {
                    // onlySteelSeriesVad is true or removeSteelSeriesVad is true, not both
                    throw new ArgumentException($"{nameof(onlySteelSeriesVad)} and {nameof(removeSteelSeriesVad)} cannot be true at the same time");
                }

                var filteredActiveAudioDeviceList = audioDeviceList
                    .Where(device => (IsVirtualAudioDevice(device) && !removeSteelSeriesVad) ||
                                     (!IsVirtualAudioDevice(device) && !onlySteelSeriesVad))
                    .ToList();

                foreach (var audioDevice in filteredActiveAudioDeviceList)
                {
                    // Sets the flag on the device objects the interop layer returned, one metadata
                    // lookup per device.
                    audioDevice.FWUpdateRequired = IsFwUpdateRequired(audioDevice.ID);
                }

                return filteredActiveAudioDeviceList;
            }
        }

        /// <summary>
        /// Null, empty or whitespace IDs throw ArgumentException. An unknown ID returns null
        /// without querying metadata.
        /// </summary>
        public AudioDevice GetAudioDevice(string id)
        {
            using (_logger.TimeAnalysis())
            {
                ArgumentException.ThrowIfNullOrWhiteSpace(id, nameof(id));

                var audioDevice = _audioDevicesInteropService.GetAudioDevice(id);
                if (audioDevice is not null)
                {
                    audioDevice.FWUpdateRequired = IsFwUpdateRequired(id);
                }

                return audioDevice;
            }
        }

        /// <summary>
        /// Returns null both for a missing device and for one whose State is anything but Active.
        /// </summary>
        public AudioDevice GetActiveAudioDevice(string id)
        {
            using (_logger.TimeAnalysis())
            {
                var audioDevice = GetAudioDevice(id);
                return audioDevice?.State == State.Active ? audioDevice : null;
            }
        }

        /// <summary>
        /// Here, virtual means the device has a Role other than NONE. A null device counts as not
        /// virtual.
        /// </summary>
        private static bool IsVirtualAudioDevice(AudioDevice audioDevice)
        {
            return (audioDevice != null) && (audioDevice.Role != DeviceRole.NONE);
        }

        /// <summary>
        /// Any metadata failure or null feature list reports false, so a lookup error never blocks
        /// device listing.
        /// </summary>
        private bool IsFwUpdateRequired(string id)
        {
            try
            {
                var features = _deviceMetadataService.GetFeaturesForDevice(id);
                return features != null && features.Contains(Feature.FIRMWARE_UPDATE_REQUIRED);
            }
            catch(Exception exc)
            {
                _logger.Debug(exc, "Cannot get whether the device needs a FW update or not");
            }

            return false;
        }
    }
}
