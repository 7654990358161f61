/*
 * Declares listing audio devices filtered by data flow, state and two flags, and fetching one
 * device by id through two separate lookups.
 */
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    public interface IAudioDevicesInformationService
    {
        /// <summary>
        /// deviceDataFlow is declared nullable, so null is an accepted argument, while state and
        /// both flags must always be supplied.
        /// </summary>
        List<AudioDevice> GetAudioDevices(
            DeviceDataFlow? deviceDataFlow,
            State state,
            bool onlySteelSeriesVad,
            bool removeSteelSeriesVad);

        AudioDevice GetActiveAudioDevice(string id);

        AudioDevice GetAudioDevice(string id);
    }
}
