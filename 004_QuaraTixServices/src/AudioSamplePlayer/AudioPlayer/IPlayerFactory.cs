/*
 * Declares how callers obtain an IPlayer for a given audio device, device role and audio sample.
 */
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.AudioSamplePlayer.AudioPlayer
{
    public interface IPlayerFactory
    {
        IPlayer GetPlayer(IMMDevice device, DeviceRole role, AudioSample sample);
    }
}
