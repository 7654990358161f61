/*
 * Pushes GG's device metadata event through the running GG fixture and checks that each event
 * replaces the stored feature lists as a whole, rather than merging them with earlier ones.
 */
using System.Text.Json.Nodes;
using QuaraTix.Models.Features;
using QuaraTix.Services.DeviceMetadatas;

namespace QuaraTix.Tests;

/// <summary>
/// DeviceMetadatas: the features of each device, from GG's metadata events.
/// </summary>
public class DeviceMetadatasTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void Each_metadata_event_replaces_the_features_of_the_devices()
    {
        using var engine = new EngineServices(gg);
        gg.Connect(engine);
        var metadata = engine.Get<IDeviceMetadataService>();
        var updates = 0;
        // Interlocked is used because WaitUntil reads the count on the test thread while the event
        // may be raised on another.
        metadata.MetadataUpdated += (_, _) => Interlocked.Increment(ref updates);
        metadata.Register();

        gg.Push("EVENT_MM_DEVICE_METADATA", new JsonArray(Entry("{a}", "line_out", "bindable"), Entry("{b}", "headphone_out")));
        EngineServices.WaitUntil(() => updates == 1);
        Assert.Equal([Feature.LineOut, Feature.Bindable], metadata.GetFeaturesForDevice("{a}"));
        gg.Push("EVENT_MM_DEVICE_METADATA", new JsonArray(Entry("{b}", "line_out")));
        EngineServices.WaitUntil(() => updates == 2);

        // The second event lists only {b}, so {a} is left with no features rather than keeping
        // line_out and bindable.
        Assert.Empty(metadata.GetFeaturesForDevice("{a}"));
        Assert.Equal([Feature.LineOut], metadata.GetFeaturesForDevice("{b}"));
    }

    private static JsonObject Entry(string device, params string[] features) =>
        new() { ["device_id"] = device, ["deviceName"] = "headset", ["supported_features"] = new JsonArray(features.Select(f => (JsonNode)f!).ToArray()) };
}
