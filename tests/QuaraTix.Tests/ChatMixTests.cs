using System.Text.Json.Nodes;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.ChatMix;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.Redirections;
using ChatMix = QuaraTix.Models.AudioSettings.ChatMix;

namespace QuaraTix.Tests;

/// <summary>
/// ChatMix: its state from the game and chat devices, the balance set by the user or by a
/// headset's chat mix wheel.
/// </summary>
public class ChatMixTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    private const string Speakers = GGStandIns.Speakers;

    [Fact]
    public void The_state_follows_the_game_and_chat_devices()
    {
        using var engine = new EngineServices();
        var chatMix = engine.Get<IChatMixService>();
        var redirections = engine.Get<IClassicRedirectionService>();

        // No device gives NoDeviceSelected, a game device alone gives DifferentDeviceSelected, and
        // the state is Enabled only once chat uses the same device as game.
        Assert.Equal(ChatMixState.NoDeviceSelected, chatMix.Data.State);
        redirections.SetDeviceId(RedirectionId.Game, Speakers);
        Assert.Equal(ChatMixState.DifferentDeviceSelected, chatMix.Data.State);
        redirections.SetDeviceId(RedirectionId.Chat, Speakers);
        Assert.Equal(ChatMixState.Enabled, chatMix.Data.State);
        // Only the two changes are sent as events, not the initial NoDeviceSelected state.
        Assert.Equal(["differentDeviceSelected", "enabled"], engine.SentData("EVENT_SONAR_CHATMIX_DATA").Select(d => (string)d!["state"]!));
    }

    [Fact]
    public void The_user_balance_sets_the_game_and_chat_gains_on_the_attenuation_curve()
    {
        using var engine = new EngineServices();
        var chatMix = engine.Get<IChatMixService>();
        var repository = engine.Get<IAudioRepository>();
        // Before both devices are set, chat mix is not enabled and the balance cannot be set.
        Assert.Throws<ReadonlyResourceException>(() => chatMix.SetChatMixFromUser(new ChatMix { Balance = 0.5f }));
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Game, Speakers);
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Chat, Speakers);
        var changes = new List<(float, float)>();
        chatMix.ChatMixBalanceChanged += (_, e) => changes.Add((e.NewBalance, e.OldBalance));
        var request = Guid.NewGuid();

        chatMix.SetChatMixFromUser(new ChatMix { Balance = 0.5f, Id = request });
        // A balance 0.0005 away raises no second change event, as the single change below shows,
        // and the last sent event still carries the first request's id.
        chatMix.SetChatMixFromUser(new ChatMix { Balance = 0.5005f });

        // At balance 0.5 the game gain on the curve is 1/3, and the chat render capture gain stays
        // at 1.
        Assert.Equal(1f / 3, repository.GetChatMixGainLin("Game"), 0.001f);
        Assert.Equal(1f, repository.GetCaptureChatMixGainLin("ChatRender"));
        Assert.Equal(0.5f, chatMix.Data.Balance, 0.001f);
        Assert.Equal(request.ToString(), (string)engine.SentData("EVENT_SONAR_CHATMIX_DATA").Last()!["id"]!);
        var change = Assert.Single(changes);
        // The event carries the new balance, rounded here to three places, and the old balance 0.
        Assert.Equal((0.5f, 0f), (MathF.Round(change.Item1, 3), change.Item2));
        // A balance outside the allowed range, such as -1.5, throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => chatMix.SetChatMixFromUser(new ChatMix { Balance = -1.5f }));
    }

    [Fact]
    public void A_headset_wheel_sets_the_balance_of_its_own_device_and_the_engine_is_asked_for_the_wheel()
    {
        using var engine = new EngineServices(gg);
        gg.Connect(engine);
        engine.Get<IEngineCommunicationService>().UpdateCache();
        var chatMix = engine.Get<IChatMixService>();
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Game, Speakers);
        engine.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Chat, Speakers);
        engine.Get<IChatMixEventsService>().Register();

        // After registering, the engine asks GG for the chat mix of the chosen speakers; the
        // answer makes the state FiniteWheel, which leaves the balance read-only for the user.
        gg.Output.WaitFor("sent EVENT_DEVICE_FETCH_CHATMIX", Speakers);
        Assert.Equal(ChatMixState.FiniteWheel, chatMix.Data.State);
        Assert.Throws<ReadonlyResourceException>(() => chatMix.SetChatMixFromUser(new ChatMix { Balance = 0.5f }));
        // The event for another headset is pushed first and must not move the balance of the
        // chosen device.
        gg.Push("EVENT_DEVICE_CHATMIX", Wheel("{another-headset}", 40, 100));
        gg.Push("EVENT_DEVICE_CHATMIX", Wheel(Speakers, 100, 40));

        // Game attenuation 100 and chat attenuation 40 are expected to give -0.6, the value of (40
        // − 100) / 100.
        EngineServices.WaitUntil(() => Math.Abs(chatMix.Data.Balance + 0.6f) < 0.001f);
        gg.Output.WaitFor("sent EVENT_SONAR_CHATMIX_DATA", "-0.6");
    }

    /// <summary>
    /// Builds an absolute chat mix event body for one device with its game and chat attenuations.
    /// </summary>
    private static JsonObject Wheel(string device, int game, int chat) => new()
    {
        ["devices"] = new JsonArray(device), ["changeType"] = "absolute", ["absoluteGameAttenuation"] = game, ["absoluteChatAttenuation"] = chat,
    };
}
