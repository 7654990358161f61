using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Models.Events.AudioSessions;

namespace QuaraTix.Interop.Services.Interfaces;

/// <summary>
/// The system's audio endpoints: the device list, the default device of each role, volume, mute,
/// state and the audio sessions, with an event for each change.
/// </summary>
public interface IAudioDevicesInteropService
{
    event EventHandler<DeviceEventArgs> DeviceAddedEvent;

    event EventHandler<DeviceEventArgs> DeviceRemovedEvent;

    event EventHandler<DeviceStateEventArgs> DeviceStateEvent;

    event EventHandler<DefaultDeviceEventArgs> DefaultDeviceEvent;

    event EventHandler<AudioDeviceVolumeEventArgs> VolumeChanged;

    event EventHandler<AudioSessionEventArgs> SessionOpen;

    event EventHandler<AudioSessionEventArgs> SessionClose;

    /// <summary>
    /// The state is a mask: a device is listed when its state is one of the bits set. A null data
    /// flow lists devices of both flows.
    /// </summary>
    List<AudioDevice> GetAudioDeviceList(State state, DeviceDataFlow? dataFlow = null);

    /// <summary>
    /// Null when no device has this id.
    /// </summary>
    AudioDevice GetAudioDevice(string id);

    /// <summary>
    /// Master volume as a scalar from 0 to 1.
    /// </summary>
    float GetDeviceVolume(AudioDevice device);

    void SetDeviceVolume(AudioDevice device, float volume);

    bool GetDeviceMute(AudioDevice device);

    void SetDeviceMute(AudioDevice device, bool mute);

    IEnumerable<AudioSession> GetSessions(string deviceId);

    void SetAudioDeviceAsDefault(string id, DeviceDefaultRoles role);

    /// <summary>
    /// Enables or disables the device.
    /// </summary>
    void SetDeviceState(string id, bool isEnabled);
}
