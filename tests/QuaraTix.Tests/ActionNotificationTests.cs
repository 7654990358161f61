/*
 * Each test builds its own EngineServices and checks the action notification service three ways:
 * the action list it returns for the sonar provider, the single request it makes to the audio
 * engine when GG's locale changes, and the events it sends to GG as volume and chat mix values
 * change. The GGStandIns fixture is shared by the whole class, and the last two tests connect to
 * it and wait on lines in its Output log.
 */
using System.Text.Json.Nodes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.ActionNotification;
using QuaraTix.Services.ChatMix;
using QuaraTix.Services.GGLocalization;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices;
using ChatMix = QuaraTix.Models.AudioSettings.ChatMix;

namespace QuaraTix.Tests;

/// <summary>
/// ActionNotification: the engine's actions (volumes, mutes, chat mix steps, device switches) as
/// GG's controllers see them, sent to the audio engine, and their values sent to GG as they change.
/// </summary>
public class ActionNotificationTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void The_actions_of_every_provider_are_listed_with_their_type_range_and_value()
    {
        using var engine = new EngineServices(gg);
        var notification = engine.Get<IActionNotificationService>();

        var actions = notification.GetSubAppActions();

        // The sonar provider is expected to list exactly 35 actions, so adding or removing one
        // changes this count.
        Assert.Equal(("sonar", 35), (actions.SubAppName, actions.Actions.Count()));
        var volume = actions.Actions.Single(a => a.ActionName == "MONITOR_GAME_VOLUME");
        // The current value 100 is a float, boxed to object so that the tuple compares against
        // Value; a fresh engine reports the en_US locale.
        Assert.Equal(("finite-range", 0, 100, (object)100f, "en_US"), (volume.ActionType, volume.Metadata.MinValue, volume.Metadata.MaxValue, volume.Value, volume.Localization.Locale));
        Assert.Equal(["toggle", "trigger", "toggle"], new[] { "MIC_MUTE", "GAME_DEVICE_SWITCH_CYCLING", "CHATMIX_GAME" }.Select(n => actions.Actions.Single(a => a.ActionName == n).ActionType));
        Assert.Equal("MASTER_MUTE", notification.GetAction("MASTER_MUTE").Name);
        Assert.Null(notification.GetAction("NO_SUCH_ACTION"));
    }

    [Fact]
    public void A_change_of_GGs_locale_sends_the_actions_to_the_audio_engine()
    {
        using var engine = new EngineServices(gg);
        gg.Connect(engine);
        // The service is resolved only so that it exists before the events are pushed; its return
        // value is not used.
        engine.Get<IActionNotificationService>();
        engine.Get<IGGLocalizationService>().Register();

        // The theme change is pushed first as a setting that must not cause a send, which the
        // single request asserted below confirms.
        gg.Push("EVENT_APP_SETTING_CHANGED", new JsonObject { ["key"] = "theme", ["value"] = "dark" });
        gg.Push("EVENT_APP_SETTING_CHANGED", new JsonObject { ["key"] = "locale", ["value"] = "fr" });

        gg.Output.WaitFor("Request finished", "POST", "/v2/subAppActions - 200");
        // The pause gives a possible second request time to reach the log before the requests are
        // counted.
        Thread.Sleep(300);
        Assert.Single(gg.Output.All, l => l.Contains("Request finished") && l.Contains("/v2/subAppActions"));
    }

    [Fact]
    public void Volume_and_chat_mix_changes_are_sent_to_GG_as_the_values_of_their_actions()
    {
        using var engine = new EngineServices(gg);
        gg.Connect(engine);
        engine.Get<IActionNotificationService>();
        // Game and chat on the same speakers enable chat mix, so the balance set below is
        // accepted.
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Game, GGStandIns.Speakers);
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Chat, GGStandIns.Speakers);

        engine.Get<IChatMixService>().SetChatMixFromUser(new ChatMix { Balance = -0.2f });
        engine.Get<IModeService>().ModeId = ModeId.Stream;
        // The streaming volume 0.35 is expected to reach GG as 35, on the 0 to 100 range of
        // MONITOR_GAME_VOLUME.
        engine.Get<ISonarDeviceVolumeService>().SetStreamingVolume(StreamRedirectionId.Monitoring, DeviceRole.Game, 0.35f);

        gg.Output.WaitFor("sent EVENT_SUB_APP_ACTIONS_DATA_CHANGED", "CHATMIX_GAME");
        gg.Output.WaitFor("sent EVENT_SUB_APP_ACTIONS_DATA_CHANGED", "MONITOR_GAME_VOLUME", "35");
    }
}
