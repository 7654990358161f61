/*
 * Tests DeviceStreamRedirection built from a DeviceRecorder and a DevicePlayer that share one
 * MMDeviceEnumeratorStandIn over AudioDevicesStandIn. Endpoint casts the enumerator's device for a
 * role to MMDeviceStandIn, so the tests can read its OpenStreams and FramesRendered counters.
 * Start must make frames reach the destination and Stop must close every stream. An unknown source
 * must leave the destination with no stream open.
 */
using QuaraTix.Interop.Services.Interfaces.StreamRedirection;
using QuaraTix.Interop.Services.Services.StreamRedirection;
using QuaraTix.Models.AudioSettings;
using WindowsAudio.StandIns;

namespace QuaraTix.Tests;

public class DeviceStreamRedirectionTests
{
    private readonly AudioDevicesStandIn _devices = new();
    private readonly MMDeviceEnumeratorStandIn _enumerator;
    private readonly IDeviceStreamRedirection _redirection;

    public DeviceStreamRedirectionTests()
    {
        _enumerator = new MMDeviceEnumeratorStandIn(_devices);
        _redirection = new DeviceStreamRedirection(new DeviceRecorder(_enumerator), new DevicePlayer(_enumerator), new QuaraTix.Logging.Logger(Serilog.Core.Logger.None));
    }

    [Fact]
    public void Start_plays_the_source_on_the_destination_until_Stop()
    {
        var source = Endpoint(DeviceRole.Game);
        var destination = Endpoint(DeviceRole.ChatRender);

        _redirection.Start(source.ID, destination.ID);
        // Polls for up to 5 seconds because the test does not expect frames to be rendered before
        // Start returns.
        var started = SpinWait.SpinUntil(() => destination.FramesRendered > 0, TimeSpan.FromSeconds(5));
        _redirection.Stop();
        // The count read after Stop must still be the same 100 ms later, which shows that
        // rendering has stopped.
        var rendered = destination.FramesRendered;
        Thread.Sleep(100);

        Assert.True(started);
        Assert.Equal((0, 0), (source.OpenStreams, destination.OpenStreams));
        Assert.Equal(rendered, destination.FramesRendered);
    }

    [Fact]
    public void Start_with_an_unknown_source_stops_the_destination_again()
    {
        var destination = Endpoint(DeviceRole.ChatRender);

        _redirection.Start("no such device", destination.ID);

        Assert.Equal(0, destination.OpenStreams);
    }

    private MMDeviceStandIn Endpoint(DeviceRole role) =>
        (MMDeviceStandIn)_enumerator.GetDevice(_devices.GetAudioDeviceList(State.Active, DeviceDataFlow.Render).Single(d => d.Role == role).ID);
}
