/*
 * Checks how the engine communication service learns about devices. It reads the audio engine's
 * device list through UpdateCache, then applies GG's metadata and wireless connection events. It
 * also checks that the sidetone service reacts to stream monitoring. Expected values come from the
 * fixture's device list: a wireless headset on the speakers with per-mode features, and a
 * microphone flagged for a firmware update.
 */
using System.Text.Json.Nodes;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Engine.Repository;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Tests;

/// <summary>
/// Engine: the audio engine's devices read from its API stand-in, GG's device events, sidetone.
/// </summary>
public class EngineTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void UpdateCache_reads_the_devices_their_features_and_wireless_state_from_the_audio_engine()
    {
        using var engine = new EngineServices(gg);
        var communication = engine.Get<IEngineCommunicationService>();
        var updated = 0;
        // The count is read right after UpdateCache with no wait, so the test relies on the event
        // being raised during that call.
        communication.EngineMmDevicesMetadataListUpdated += (_, _) => updated++;

        communication.UpdateCache();

        Assert.Equal(1, updated);
        Assert.Equal(("wireless_headset", "Wireless Headset"), (communication.GetEngineDevice(GGStandIns.Speakers)!.Name, communication.GetEngineDevice(GGStandIns.Speakers)!.FullName));
        Assert.Equal([Feature.SoftwareChatmixFinite, Feature.HeadphoneOut, Feature.LineOut], communication.GetDeviceFeatures(GGStandIns.Speakers));
        Assert.Equal([Feature.SonarFwUpdateRequired], communication.GetDeviceFeatures(GGStandIns.Microphone));
        // Bindable is missing from the headset's general features but listed for the stream
        // sub-app mode, so the answer depends on the mode: true for Stream, false for Classic.
        Assert.True(communication.IsSteelseriesAudioDeviceSupportsFeature(GGStandIns.Speakers, Feature.Bindable, ModeId.Stream));
        Assert.False(communication.IsSteelseriesAudioDeviceSupportsFeature(GGStandIns.Speakers, Feature.Bindable, ModeId.Classic));
        var headset = communication.GetEngineDeviceData(GGStandIns.Speakers);
        Assert.True(headset.IsWirelessSteelseriesSupported && headset.IsWirelessSteelseriesConnected);
        Assert.False(communication.GetEngineDeviceData(GGStandIns.Microphone).IsWirelessSteelseriesSupported);
        Assert.True(engine.Get<IWirelessDeviceRepository>().IsStored(GGStandIns.Speakers));
    }

    [Fact]
    public void GG_device_events_add_metadata_and_wireless_state()
    {
        using var engine = new EngineServices(gg);
        var communication = engine.Get<IEngineCommunicationService>();
        communication.UpdateCache();
        gg.Connect(engine);
        var wireless = new System.Collections.Concurrent.ConcurrentQueue<(string, bool)>();
        communication.WirelessConnectionStatusChanged += (_, e) => wireless.Enqueue((e.Id, e.IsConnected));

        gg.Push("EVENT_MM_DEVICE_METADATA", new JsonArray(
            new JsonObject { ["device_id"] = "{new-dongle}", ["deviceName"] = "wireless_headset", ["supported_features"] = new JsonArray("line_out") },
            new JsonObject { ["device_id"] = GGStandIns.Microphone, ["deviceName"] = "renamed", ["supported_features"] = new JsonArray() }));
        gg.Push("EVENT_WIRELESS_DEVICE_CONNECTION_STATUS", new JsonObject { ["deviceName"] = "wireless_headset", ["isConnected"] = false, ["devices"] = new JsonArray(GGStandIns.Speakers) });

        // Only the wireless event is awaited; the metadata assertions after it rely on the earlier
        // push having been handled by then.
        EngineServices.WaitUntil(() => wireless.Contains((GGStandIns.Speakers, false)));
        Assert.False(communication.GetEngineDeviceData(GGStandIns.Speakers).IsWirelessSteelseriesConnected);
        Assert.Equal([Feature.LineOut], communication.GetDeviceFeatures("{new-dongle}"));
        // The new dongle shares the headset's name and is expected to take engine device id 1, the
        // headset's id in the fixture list.
        Assert.Equal(1, communication.GetDeviceMetadata("{new-dongle}")!.EngineDeviceId);
        // The name pushed for the microphone does not replace usb_mic, the name already read from
        // the audio engine.
        Assert.Equal("usb_mic", communication.GetDeviceMetadata(GGStandIns.Microphone)!.Name);
    }

    [Fact]
    public void Turning_stream_monitoring_on_turns_the_headset_sidetone_off()
    {
        using var engine = new EngineServices(gg);
        engine.Get<IEngineCommunicationService>().UpdateCache();
        // Resolving the sidetone service creates it before monitoring changes; nothing is called
        // on it, so its reaction comes from what it set up when created.
        engine.Get<ISidetoneService>();
        var streams = engine.Get<IStreamRedirectionService>();
        streams.SetDeviceId(StreamRedirectionId.Monitoring, GGStandIns.Speakers);

        streams.UpdateStreamMonitoring(true);

        // The check is GG's log of a sidetone-enabled request for engine device 1, the headset,
        // finishing with 200.
        gg.Output.WaitFor("Request finished", "POST", "/device/1/deviceFunction/sidetone-enabled - 200");
    }
}
