/*
 * Looks up audio devices through the interop layer and tags each with whether the engine reports a
 * firmware update as required. A device counts as virtual when its role is not None, and two flags
 * keep or remove virtual devices from lists. Each public lookup runs inside a logger TimeAnalysis
 * scope. A failed firmware query is logged at debug level and treated as no update needed.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Services.Engine;

namespace QuaraTix.Services.AudioDevicesInformation;

public class AudioDevicesInformationService : IAudioDevicesInformationService
{
    private readonly IAudioDevicesInteropService _audioDevicesInteropService;
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly ILogger _logger;
    public AudioDevicesInformationService(IAudioDevicesInteropService audioDevicesInteropService,
                                   IEngineCommunicationService engineCommunicationService,
                                   ILogger logger)
    {
        _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public List<AudioDevice> GetAudioDevices(DeviceDataFlow? deviceDataFlow, State state, bool onlySteelSeriesVad, bool removeSteelSeriesVad)
    {
        using (_logger.TimeAnalysis())
        {
            List<AudioDevice> audioDevices = deviceDataFlow.HasValue
                ? _audioDevicesInteropService.GetAudioDeviceList(state, deviceDataFlow)
                : _audioDevicesInteropService.GetAudioDeviceList(state);

            // Checked after the interop list is fetched. Both flags false returns every device;
            // onlySteelSeriesVad keeps only devices whose role is not None; removeSteelSeriesVad
            // keeps only devices whose role is None.
            if (onlySteelSeriesVad && removeSteelSeriesVad)
            {
                throw new ArgumentException("onlySteelSeriesVad and removeSteelSeriesVad cannot be true at the same time");
            }
            
            List<AudioDevice> finalList = audioDevices.Where(device =>
                (IsVirtualAudioDevice(device) && !removeSteelSeriesVad)
                || (!IsVirtualAudioDevice(device) && !onlySteelSeriesVad)
                ).ToList();
            
            
            // Check for FW update
            foreach(var audioDevice in finalList)
            {
                // Makes one engine request per listed device.
                audioDevice.FWUpdateRequired = IsFwUpdateRequired(audioDevice.ID);
            }

            return finalList;
        }
    }

    public AudioDevice GetAudioDevice(string id)
    {
        using (_logger.TimeAnalysis())
        {
            // A null or whitespace id throws before the interop call.
            ArgumentException.ThrowIfNullOrWhiteSpace(id);
            
            AudioDevice audioDevice = _audioDevicesInteropService.GetAudioDevice(id);
            if (audioDevice != null)
            {
                audioDevice.FWUpdateRequired = IsFwUpdateRequired(id);
            }

            return audioDevice;
        }
    }

    /// <summary>
    /// Returns null both when the device is not found and when its State is not Active.
    /// </summary>
    public AudioDevice GetActiveAudioDevice(string id)
    {
        using (_logger.TimeAnalysis())
        {
            AudioDevice gameAudioDevice = GetAudioDevice(id);
            return gameAudioDevice?.State == State.Active
                ? gameAudioDevice
                : null;
        }
    }

    private static bool IsVirtualAudioDevice(AudioDevice audioDevice)
    {
        return audioDevice != null && audioDevice.Role != DeviceRole.None;
    }

    private bool IsFwUpdateRequired(string id)
    {
        try
        {
            var deviceFeatures = _engineCommunicationService.GetDeviceFeatures(id);
            // A null feature set counts as no update required.
            return deviceFeatures is not null
                && deviceFeatures.Contains(Feature.SonarFwUpdateRequired);
        }
        catch (Exception e)
        {
            _logger.Debug(e, "Cannot get whether the device needs a FW update or not");
        }
        return false;
    }
}
