/*
 * Pushes GG action events into a connected engine and checks how the registered handlers apply
 * them. Each test builds its own engine through Registered, sends
 * EVENT_SUB_APP_ACTIONS_DATA_CHANGED payloads with Act, and then checks the resulting state. The
 * actions take effect asynchronously, so the tests poll or sleep instead of reading the state at
 * once.
 */
using System.Text.Json.Nodes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.EventActionHandlers;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices;

namespace QuaraTix.Tests;

/// <summary>
/// EventActionHandlers: the engine's actions triggered from GG (a controller or a keyboard), as
/// GG's EVENT_SUB_APP_ACTIONS_DATA_CHANGED.
/// </summary>
public class EventActionHandlersTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void Volume_and_mute_actions_for_this_app_set_the_stream_volumes()
    {
        using var engine = Registered();
        engine.Get<IModeService>().ModeId = ModeId.Stream;
        var volumes = engine.Get<ISonarDeviceVolumeService>();

        // 35 is a percentage and is expected back as 0.35; the action from the "engine" sub-app
        // and the unknown action name must both leave that value alone.
        Act("sonar", "MONITOR_GAME_VOLUME", 35);
        Act("engine", "MONITOR_GAME_VOLUME", 80);
        Act("sonar", "NO_SUCH_ACTION", 80);
        Act("sonar", "STREAMING_CHAT_MUTE", true);

        // The test waits on the mute because it is the last action pushed, and takes it as a sign
        // that the earlier actions have been handled too.
        EngineServices.WaitUntil(() => volumes.GetStreamingMute(StreamRedirectionId.Streaming, DeviceRole.ChatRender));
        Assert.Equal(0.35f, volumes.GetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.Game), 0.001f);
        Assert.False(volumes.GetStreamingMute(StreamRedirectionId.Monitoring, DeviceRole.ChatRender));
    }

    [Fact]
    public void A_device_switch_action_moves_the_role_to_its_next_fallback_device_in_classic_mode_only()
    {
        using var engine = Registered();
        var redirections = engine.Get<IClassicRedirectionService>();
        engine.Get<IModeService>().ModeId = ModeId.Stream;

        Act("sonar", "GAME_DEVICE_SWITCH_CYCLING", "");
        // In Stream mode the switch must do nothing; the sleep gives a wrongly handled action time
        // to land before the empty check.
        Thread.Sleep(500);
        Assert.Empty(redirections.GetDeviceId(RedirectionId.Game) ?? "");
        engine.Get<IModeService>().ModeId = ModeId.Classic;
        Act("sonar", "GAME_DEVICE_SWITCH_CYCLING", "");

        EngineServices.WaitUntil(() => redirections.GetDeviceId(RedirectionId.Game) == GGStandIns.Speakers);
    }

    /// <summary>
    /// The engine connected to GG, with the action handlers and the fallback lists that the
    /// device switch runs through.
    /// </summary>
    private EngineServices Registered()
    {
        var engine = new EngineServices(gg);
        gg.Connect(engine);
        // Resolving the fallback service here builds its lists before the handlers are registered.
        engine.Get<IFallbackService>();
        engine.Get<IEventActionHandlerService>().Register();
        return engine;
    }

    /// <summary>
    /// Every action carries an empty GUID as its id; value is a JsonNode, so numbers, booleans and
    /// strings convert to it implicitly.
    /// </summary>
    private void Act(string subApp, string action, JsonNode value) =>
        gg.Push("EVENT_SUB_APP_ACTIONS_DATA_CHANGED", new JsonObject { ["subAppName"] = subApp, ["id"] = Guid.Empty.ToString(), ["actionName"] = action, ["value"] = value });
}
