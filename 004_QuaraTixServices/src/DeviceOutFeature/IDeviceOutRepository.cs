/*
 * Declares get and set for the device output path, and for output volume and mute keyed by a
 * Feature; each setter returns a value.
 */
using QuaraTix.Models.Features;

namespace QuaraTix.Services.DeviceOutFeature;

public interface IDeviceOutRepository
{
    Feature GetOutPath();
    Feature SetOutPath(Feature feature);
    float SetOutVolume(Feature feature, float volume);
    float GetOutVolume(Feature feature);
    bool SetOutMute(Feature feature, bool mute);
    bool GetOutMute(Feature feature);
}
