/*
 * Declares getting and setting the output path as a Feature, plus per-Feature mute and volume,
 * with each setter returning the type it takes. It also exposes the current DeviceOutData.
 */
using QuaraTix.Models.Features;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Engine;

namespace QuaraTix.Services.DeviceOut;

public interface IDeviceOutService
{
    DeviceOutData Data { get; }
    Feature SetDeviceOut(Feature feature);

    Feature GetDeviceOut();

    bool SetDeviceOutMute(Feature feature, bool mute);

    bool GetDeviceOutMute(Feature feature);

    float SetDeviceOutVolume(Feature feature, float volume);

    float GetDeviceOutVolume(Feature feature);
}
