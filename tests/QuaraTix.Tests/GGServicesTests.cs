using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.DeviceConnection;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Configs;
using QuaraTix.Services.Engine;
using QuaraTix.Services.GGDeviceEvent;
using QuaraTix.Services.GGLocalization;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.KeyboardShortcuts;
using QuaraTix.Services.Overlays;
using QuaraTix.Services.Quickset;
using QuaraTix.Services.SubApps;
using QuaraTix.Services.Users;

namespace QuaraTix.Tests;

/// <summary>
/// The services that follow GG: its events on the websocket and its HTTP routes (old GG's stand-in).
/// </summary>
public sealed class GGServicesTests(GGStandIns gg) : IClassFixture<GGStandIns>, IDisposable
{
    /// <summary>
    /// ggSocketDouble: true gives the host the GGSocket that the property at the end relies on;
    /// xUnit builds a new instance, and so a new host, for each test.
    /// </summary>
    private readonly EngineServices _host = new(gg, ggSocketDouble: true);

    [Fact]
    public void A_user_logging_in_and_out_on_GG_is_followed_and_announced()
    {
        var users = _host.Get<IUserService>();
        var uuid = Guid.NewGuid();
        var events = new List<string>();
        users.LoggedIn += (_, e) => events.Add($"in {e.Uuid}");
        users.LoggedOut += (_, e) => events.Add($"out {e.Uuid}");
        Assert.False(users.User.LoggedIn);

        GGSocket.Push("EVENT_USER_LOGGED_IN", new { loggedIn = true, uuid, name = "Ana" });
        // The user is captured before the logouts so that its Name can still be checked after
        // them.
        var loggedIn = users.User;
        // A logout for a different uuid must be ignored: only one out event, for the logged-in
        // user, is expected.
        GGSocket.Push("EVENT_USER_LOGGED_OUT", new { user_uuid = Guid.NewGuid() });
        GGSocket.Push("EVENT_USER_LOGGED_OUT", new { user_uuid = uuid });

        Assert.Equal("Ana", loggedIn.Name);
        Assert.Equal([$"in {uuid}", $"out {uuid}"], events);
        Assert.Null(users.User.Uuid);
    }

    [Fact]
    public void The_GG_locale_is_read_at_start_and_again_when_GG_changes_it()
    {
        var localization = _host.Get<IGGLocalizationService>();
        string? changed = null;
        localization.GgLocaleChanged += (_, e) => changed = e.CurrentLocale;
        localization.Register();

        // Only the locale key matters, so a theme change must raise nothing.
        GGSocket.Push("EVENT_APP_SETTING_CHANGED", new { key = "theme", value = "dark" });
        Assert.Null(changed);
        GGSocket.Push("EVENT_APP_SETTING_CHANGED", new { key = "locale", value = "fr_FR" });

        // fr_FR was pushed, yet en_US is expected both as the current locale and in the event, so
        // the locale is read back from GG instead of being taken from the payload.
        Assert.Equal("en_US", localization.CurrentGGLocale);
        Assert.Equal("en_US", changed);
    }

    [Fact]
    public void GGs_device_events_reach_their_handlers()
    {
        var deviceEvents = _host.Get<IGGDeviceEventService>();
        var seen = new List<object>();
        deviceEvents.ChatmixChanged += (_, e) => seen.Add(e);
        deviceEvents.WirelessDeviceConnectionStatusChanged += (_, e) => seen.Add(e);
        deviceEvents.DeviceConnection += (_, e) => seen.Add(e);

        // The attenuations 20 and 80 are expected unchanged in the chatmix event args.
        GGSocket.Push("EVENT_DEVICE_CHATMIX", new { devices = new[] { "headset" }, changeType = "Absolute", absoluteGameAttenuation = 20, absoluteChatAttenuation = 80 });
        // A disconnected wireless device with no devices is expected to raise nothing, since
        // Assert.Collection lists only the connected event.
        GGSocket.Push("EVENT_WIRELESS_DEVICE_CONNECTION_STATUS", new { deviceName = "headset", isConnected = false, devices = Array.Empty<string>() });
        GGSocket.Push("EVENT_WIRELESS_DEVICE_CONNECTION_STATUS", new { deviceName = "headset", isConnected = true, devices = new[] { "{render}" } });
        GGSocket.Push("EVENT_DEVICE_CONNECTION", new { id = 3, name = "headset" });

        Assert.Collection(seen,
            e => Assert.Equal((20, 80), (((ChatMixEventArgs)e).AbsoluteGameAttenuation, ((ChatMixEventArgs)e).AbsoluteChatAttenuation)),
            e => Assert.True(((WirelessDeviceConnectionEventArgs)e).WirelessDeviceConnection.IsConnected),
            e => Assert.Equal("headset", ((DeviceConnectionEventArgs)e).DeviceConnection.Name));
    }

    [Fact]
    public async Task A_Sonar_shortcut_pressed_in_GG_becomes_its_action_and_shortcuts_are_assigned_through_GG()
    {
        var shortcutEvents = _host.Get<IKeyboardShortcutEventsService>();
        var shortcuts = _host.Get<IKeyboardShortcutService>();
        var actions = new List<ActionEventArgs>();
        shortcutEvents.ShortcutTriggered += (_, e) => actions.Add(e);
        shortcutEvents.Register();

        // Shortcut 1 is expected to become GameVolumeMute, while shortcut 16 raises no action, as
        // Assert.Single below requires.
        GGSocket.Push("EVENT_KEYBOARD_SHORTCUT", new { shortcutId = 1 });
        GGSocket.Push("EVENT_KEYBOARD_SHORTCUT", new { shortcutId = 16 });
        int[] mutes = [7, 10, 13, 16, 19];
        // Assignment reaches GG asynchronously, hence the SpinWait until all five ids are listed.
        foreach (var id in mutes)
        {
            shortcuts.AssignShortcut(new KeyboardShortcut { Id = id, TriggerData = "F1" });
        }

        Assert.True(SpinWait.SpinUntil(() => mutes.All(id => shortcuts.GetShortcuts().Any(s => s.Id == id)), TimeSpan.FromSeconds(5)));
        // Assigning Ctrl+M to the Mute render shortcuts is expected to change ids 10 to 19 and
        // leave id 7 at F1.
        var assigned = (await shortcuts.AssignRenderShortcutsAsync(QuaraTix.Models.KeyboardShortcuts.Type.Mute, "Ctrl+M")).ToDictionary(s => s.Id, s => s.TriggerData);

        Assert.Equal(EventAction.GameVolumeMute, Assert.Single(actions).ActionToTrigger);
        Assert.Equal(["F1", "Ctrl+M", "Ctrl+M", "Ctrl+M", "Ctrl+M"], mutes.Select(id => assigned[id]));
        // Reassigning shortcut 1 must throw ArgumentException.
        Assert.Throws<ArgumentException>(() => shortcuts.AssignShortcut(new KeyboardShortcut { Id = 1, TriggerData = "F2" }));
    }

    [Fact]
    public void When_the_engine_is_ready_its_client_is_registered_its_devices_read_and_the_status_sent()
    {
        var subApps = _host.Get<ISubAppReadyService>();

        // Register sends EVENT_SONAR_STATUS; the engine client is then removed, so only the later
        // EVENT_SUB_APP_READY can register it again.
        subApps.Register();
        GGSocket.WaitFor("EVENT_SONAR_STATUS");
        _host.Get<IHttpClientRepository>().UnRegister("engine");
        GGSocket.Push("EVENT_SUB_APP_READY", new { subAppName = "engine", metadata = new { } });

        Assert.True(SpinWait.SpinUntil(() => _host.Get<IHttpClientRepository>().DoesClientExist("engine"), TimeSpan.FromSeconds(10)));
        Assert.Equal(GGStandIns.Headset, _host.Get<IEngineCommunicationService>().GetEngineDevice("{0.0.0.00000000}.{speakers}")?.Name);
    }

    [Fact]
    public async Task The_overlays_are_registered_with_GG_then_shown_and_changed_there()
    {
        var overlays = _host.Get<IOverlaysService>();

        // Registration with GG must succeed before the overlays can be changed there.
        Assert.True(await overlays.RegisterOverlaysToGG());
        await overlays.SetEnabled("muteOverlay", false);
        await overlays.SetAllOverlaysPosition(OverlayPosition.BottomLeft);
        var settings = (await overlays.GetAllOverlaysSettings())!;

        // Four overlays are expected, all moved to BottomLeft, with muteOverlay disabled and
        // volumeOverlay still enabled.
        Assert.Equal(4, settings.Settings.Count());
        Assert.All(settings.Settings, o => Assert.Equal((int)OverlayPosition.BottomLeft, o.Position));
        Assert.False(settings.Settings.Single(o => o.Name == "muteOverlay").IsEnabled);
        Assert.True(settings.Settings.Single(o => o.Name == "volumeOverlay").IsEnabled);

        // An event with no label fails to show; its batch is dropped, and a later event is shown. A
        // slow timer can take the next event into the dropped batch too, so it is sent again.
        int Shown() => gg.Output.All.Count(l => l.Contains("volumeOverlay shown"));
        var shown = Shown();
        overlays.AddOverlayEvent(new VolumeOverlayEvent(null, StreamRedirectionId.Mic, 0.5f, OverlayVolumeDirection.Up, ActionSource.Web));
        var deadline = DateTime.UtcNow.AddSeconds(10);
        // Each pass waits 500 ms, adds a game volume event, then allows one second for a new shown
        // line; the 10 second deadline bounds the retries.
        do
        {
            Thread.Sleep(500);
            overlays.AddOverlayEvent(new VolumeOverlayEvent(DeviceRole.Game, null, 0.5f, OverlayVolumeDirection.Up, ActionSource.Web));
        }
        while (!SpinWait.SpinUntil(() => Shown() > shown, TimeSpan.FromSeconds(1)) && DateTime.UtcNow < deadline);
        Assert.True(Shown() > shown);
    }

    [Fact]
    public async Task Quickset_gives_GG_the_selected_game_config_as_the_loadouts_default_and_reads_the_active_loadout()
    {
        var quickset = _host.Get<IQuicksetService>();

        // Two overlapping RegisterAsync calls must both complete.
        await Task.WhenAll(quickset.RegisterAsync(), quickset.RegisterAsync());

        Assert.True(quickset.IsEnabled);
        Assert.Equal("Default", quickset.SelectedProfile?.Name);
        using var client = gg.Client();
        // The active loadout read from GG must include a config whose config_type is sonar.
        var configs = JsonNode.Parse(await client.GetStringAsync("/v1/loadouts/active"))!["activeLoadout"]!["configs"]!.AsArray();
        Assert.Contains(configs, c => (string?)c!["config_type"] == "sonar");
        // Registered once, however many calls overlap: a selected game config reaches GG once.
        var updates = 0;
        using var ggClient = gg.Client();
        using var counting = new LoopbackServer(app => app.Map("/{**path}", async (HttpContext context) =>
        {
            if (context.Request.Path == "/v1/loadouts/defaultConfig/addOrUpdate") Interlocked.Increment(ref updates);
            using var forward = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Path + context.Request.QueryString);
            if (context.Request.ContentType != null) forward.Content = new StreamContent(context.Request.Body) { Headers = { ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType) } };
            using var answer = await ggClient.SendAsync(forward);
            context.Response.StatusCode = (int)answer.StatusCode;
            await answer.Content.CopyToAsync(context.Response.Body);
        }));
        _host.Get<IHttpClientRepository>().UnRegister("gg");
        // Re-registering "gg" at the proxy address sends the service's later GG calls through the
        // counter.
        _host.Get<IHttpClientRepository>().Register("gg", counting.Address, true);
        _host.Get<IConfigsService>().SelectConfig(QuaraTix.Services.Constants.Config.GameDefaultPresetId);
        Assert.True(SpinWait.SpinUntil(() => updates > 0, TimeSpan.FromSeconds(5)));
        // The extra 500 ms lets any duplicate update arrive before the count is checked.
        Thread.Sleep(500);
        Assert.Equal(1, updates);
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Not null, because the host was built with a socket double.
    /// </summary>
    private GGSocketDouble GGSocket => _host.GGSocket!;
}
