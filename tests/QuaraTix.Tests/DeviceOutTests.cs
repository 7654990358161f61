/*
 * Exercises the device-out service against the GG fixture's wireless headset. Values set through
 * the service are stored and sent to the audio engine, and volume changes reported by the headset
 * are stored and forwarded to the front end. Each test builds an engine in stream mode with both
 * stream redirections on the headset's speakers, where the fixture lists HeadphoneOut, LineOut and
 * Bindable.
 */
using System.Text.Json.Nodes;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.DeviceOut;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Tests;

/// <summary>
/// DeviceOut: the headset's output path, volume and mute, kept by the engine and set on the
/// headset through the audio engine, and changes made on the headset itself.
/// </summary>
public class DeviceOutTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void The_output_path_volume_and_mute_are_stored_and_set_on_the_monitoring_headset()
    {
        using var engine = OnHeadset();
        var deviceOut = engine.Get<IDeviceOutService>();
        // The fixture output is shared by every test on this GG, so earlier settings requests are
        // counted first and the wait below looks only for new ones.
        var sent = Settings().Count;

        Assert.Equal(Feature.LineOut, deviceOut.SetDeviceOut(Feature.LineOut));
        Assert.Equal(0.42f, deviceOut.SetDeviceOutVolume(Feature.HeadphoneOut, 0.42f));
        Assert.True(deviceOut.SetDeviceOutMute(Feature.HeadphoneOut, true));

        Assert.Equal((Feature.LineOut, 0.42f, true), (deviceOut.GetDeviceOut(), deviceOut.GetDeviceOutVolume(Feature.HeadphoneOut), deviceOut.GetDeviceOutMute(Feature.HeadphoneOut)));
        Assert.Equal("LineOut", deviceOut.Data.SelectedDeviceOut);
        // Each of the three setter calls above should finish one settings request, so the count
        // must grow by at least three.
        EngineServices.WaitUntil(() => Settings().Count >= sent + 3);
        Assert.Throws<ArgumentException>(() => deviceOut.SetDeviceOutVolume(Feature.Bindable, 1));
    }

    [Fact]
    public void A_volume_change_made_on_the_headset_is_stored_and_shown_but_the_echoes_of_our_own_are_not()
    {
        using var engine = OnHeadset();
        var deviceOut = engine.Get<IDeviceOutService>();
        deviceOut.SetDeviceOutVolume(Feature.HeadphoneOut, 0.42f);
        deviceOut.SetDeviceOutVolume(Feature.HeadphoneOut, 0.5f);

        // The first two events echo the volumes set above, 0.42 and 0.5, on the headset's 0–100
        // scale. Only 70 is new, so exactly one volume message reaching the front end shows that
        // the echoes are dropped.
        gg.Push("EVENT_GLOBAL_DEVICE_SETTINGS_CHANGED", HeadphoneOut(42));
        gg.Push("EVENT_GLOBAL_DEVICE_SETTINGS_CHANGED", HeadphoneOut(50));
        gg.Push("EVENT_GLOBAL_DEVICE_SETTINGS_CHANGED", HeadphoneOut(70));

        EngineServices.WaitUntil(() => engine.SentData("SONAR_EVENT_DEVICE_OUT_VOLUME_DATA").Count == 1);
        // 70 on the headset's scale arrives as 0.7; the tolerance covers float rounding.
        Assert.Equal(0.7f, (float)engine.SentData("SONAR_EVENT_DEVICE_OUT_VOLUME_DATA")[0]!["volume"]!, 0.001f);
        Assert.Equal(0.7f, deviceOut.GetDeviceOutVolume(Feature.HeadphoneOut), 0.001f);
    }

    /// <summary>
    /// Stream mode, monitoring and the stream mix on the wireless headset that the audio engine reports.
    /// </summary>
    private EngineServices OnHeadset()
    {
        var engine = new EngineServices(gg);
        gg.Connect(engine);
        // The device list is loaded from the audio engine first, so the headset's speakers are
        // known before the mode and redirections are set.
        engine.Get<IEngineCommunicationService>().UpdateCache();
        engine.Get<IModeService>().ModeId = ModeId.Stream;
        engine.Get<IStreamRedirectionService>().SetDeviceId(StreamRedirectionId.Monitoring, GGStandIns.Speakers);
        engine.Get<IStreamRedirectionService>().SetDeviceId(StreamRedirectionId.Streaming, GGStandIns.Speakers);
        return engine;
    }

    private List<string> Settings() => gg.Output.All.Where(l => l.Contains("Request finished") && l.Contains("/v1/device/settings - 200")).ToList();

    private static JsonObject HeadphoneOut(int volume) => new()
    {
        ["device"] = "wireless_headset", ["changedSettings"] = new JsonArray("headphone_out"),
        ["newGlobalSettings"] = new JsonObject { ["headphone_out"] = new JsonObject { ["type"] = "headphone_out", ["volume"] = volume, ["mute"] = false } },
    };
}
