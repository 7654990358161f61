using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioDevicesInformation;

public interface IAudioDevicesInformationService
{
    /// <summary>
    /// deviceDataFlow is nullable. state and the two bool flags narrow the list further.
    /// </summary>
    List<AudioDevice> GetAudioDevices(DeviceDataFlow? deviceDataFlow, State state, bool onlySteelSeriesVad, bool removeSteelSeriesVad);

    AudioDevice GetActiveAudioDevice(string id);

    AudioDevice GetAudioDevice(string id);
}
