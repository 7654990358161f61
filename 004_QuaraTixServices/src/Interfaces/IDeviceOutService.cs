/*
 * Declares get and set of the device output feature, and per-Feature mute and volume. Separate
 * setters handle client changes and system changes, the latter tagged with an ActionSource. A
 * DeviceOutSettingChanged event carries ActionValueChangedEventArgs.
 */
using QuaraTix.Models.Configs;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.Features;
using QuaraTix.Models.SubAppActions;
using System;

namespace QuaraTix.Services.Interfaces;

public interface IDeviceOutService
{
    /// <summary>
    /// Exposes the current output state as one DeviceOutData object beside the per-Feature getters.
    /// </summary>
    DeviceOutData Data { get; }
    Feature SetDeviceOut(Feature feature);
    Feature GetDeviceOut();

    bool SetDeviceOutMuteFromClient(Feature feature, bool mute);
    bool SetDeviceOutMuteFromSystem(ActionSource source, Feature feature, bool mute);
    bool GetDeviceOutMute(Feature feature);

    float SetDeviceOutVolumeFromClient(Feature feature, float volume);
    float SetDeviceOutVolumeFromSystem(ActionSource source, Feature feature, float volume);
    float GetDeviceOutVolume(Feature feature);

    event EventHandler<ActionValueChangedEventArgs> DeviceOutSettingChanged;
}
