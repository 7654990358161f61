/*
 * Declares storage for the out path as a Feature and for per-Feature volume and mute. Each setter
 * returns the same type it takes.
 */
using QuaraTix.Models.Features;

namespace QuaraTix.Services.DeviceOut.Repository;

public interface IDeviceOutRepository
{
    Feature GetOutPath();

    Feature SetOutPath(Feature feature);

    float SetOutVolume(Feature feature, float volume);

    float GetOutVolume(Feature feature);
    public bool SetOutMute(Feature feature, bool mute);
    public bool GetOutMute(Feature feature);
}
