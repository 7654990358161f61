using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioDevicesInformation;

public interface IAudioDevicesInformationService
{
    /// <summary>
    /// deviceDataFlow is nullable. state and the two bool flags narrow the list further; by default
    /// every device of every flow and state.
    /// </summary>
    List<AudioDevice> GetAudioDevices(DeviceDataFlow? deviceDataFlow = null, State state = State.All, bool onlySteelSeriesVad = false, bool removeSteelSeriesVad = false);

    AudioDevice GetActiveAudioDevice(string id);

    AudioDevice GetAudioDevice(string id);
}
