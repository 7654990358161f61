/*
 * Declares Register, Unregister and two handlers shaped as standard event handlers for device
 * state and default-device events.
 */
using QuaraTix.Interop.Services.Models;
namespace QuaraTix.Services.AudioDeviceStatus;

public interface IAudioDeviceStatusService
{
    void Register();

    void Unregister();

    void OnDeviceStateEvent(object sender, DeviceStateEventArgs e);

    void OnDefaultDeviceEvent(object sender, DefaultDeviceEventArgs e);
}
