/*
 * Finds the ChatRender device in the active render list of AudioDevicesStandIn and makes it the
 * Communications default through the interop interface. It then checks that exactly one
 * DefaultDeviceEvent arrived with that ID, role and render flow, and that the device now carries
 * the role flag.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using WindowsAudio.StandIns;

namespace QuaraTix.Tests;

public class AudioDevicesTests
{
    [Fact]
    public void Making_a_device_the_default_of_a_role_raises_DefaultDeviceEvent()
    {
        IAudioDevicesInteropService devices = new AudioDevicesStandIn();
        var chat = devices.GetAudioDeviceList(State.Active, DeviceDataFlow.Render).Single(d => d.Role == DeviceRole.ChatRender);
        var raised = new List<DefaultDeviceEventArgs>();
        devices.DefaultDeviceEvent += (_, e) => raised.Add(e);

        devices.SetAudioDeviceAsDefault(chat.ID, DeviceDefaultRoles.Communications);

        var e = Assert.Single(raised);
        Assert.Equal((chat.ID, DeviceDefaultRoles.Communications, DeviceDataFlow.Render), (e.DeviceID, e.Role, e.DataFlow));
        Assert.True(devices.GetAudioDevice(chat.ID).DefaultRole.HasFlag(DeviceDefaultRoles.Communications));
    }
}
