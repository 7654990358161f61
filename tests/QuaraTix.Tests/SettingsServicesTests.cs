/*
 * Checks the services that keep their state as key-value settings in the engine's database, each
 * test on its own host that is disposed afterwards. Several assertions read the stored value back
 * through a new repository or service built over IKeyValueService, which shows the state outlives
 * the instance that wrote it. The audio device interop, reached through Devices, both sets up
 * device states and shows what the services did to them. The heartbeat test replaces the "gg" HTTP
 * client with a loopback server to capture what is posted.
 */
using System.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Heartbeat;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.LinkAll;
using QuaraTix.Services.LinkAll.SettingRepository;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Onboarding;
using QuaraTix.Services.Onboarding.Repository;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices.Repositories;

namespace QuaraTix.Tests;

/// <summary>
/// The services over the key-value settings of the engine's database.
/// </summary>
public sealed class SettingsServicesTests(GGStandIns gg) : IClassFixture<GGStandIns>, IDisposable
{
    private readonly EngineServices _host = new(gg);

    [Fact]
    public void A_setting_is_inserted_read_updated_and_deleted_but_Update_never_inserts()
    {
        var settings = _host.Get<IKeyValueService>();

        settings.Insert("TEST_KEY", "one");
        var updated = settings.Update("TEST_KEY", "two");
        var read = settings.GetSetting("TEST_KEY");
        settings.Delete("TEST_KEY");

        // Update returns the stored setting, so both values read "two".
        Assert.Equal(("two", "two"), (updated.Value, read.Value));
        Assert.Null(settings.GetSetting("TEST_KEY"));
        // Update on a deleted key throws DataException instead of inserting, and Insert on the
        // existing MODE key throws as well.
        Assert.Throws<DataException>(() => settings.Update("TEST_KEY", "three"));
        Assert.Throws<DataException>(() => settings.Insert("MODE", "Stream"));
    }

    [Fact]
    public void A_mode_change_is_stored_and_announced_once()
    {
        var mode = _host.Get<IModeService>();
        var changes = new List<ModeId>();
        mode.ModeChanged += (_, e) => changes.Add(e.ModeId);

        mode.ModeId = ModeId.Stream;
        // Setting the same mode twice must raise ModeChanged only once.
        mode.ModeId = ModeId.Stream;

        Assert.Equal([ModeId.Stream], changes);
        // A fresh ModeService reads Stream back from storage.
        Assert.Equal(ModeId.Stream, new ModeService(_host.Get<IKeyValueService>()).ModeId);
    }

    [Fact]
    public void Link_points_every_other_render_redirection_at_the_source_device_and_the_setting_is_stored()
    {
        var redirections = _host.Get<IClassicRedirectionService>();
        var linkAll = _host.Get<ILinkAllService>();
        // The physical speakers are the active render device with Role None, since the virtual
        // devices each carry a role.
        var speakers = Devices.GetAudioDeviceList(State.Active, DeviceDataFlow.Render).Single(d => d.Role == DeviceRole.None).ID;
        redirections.SetDeviceId(RedirectionId.Game, speakers);

        // Enabling link-all is stored, and Link then points Chat, Media and Aux at the Game
        // redirection's device.
        linkAll.IsRenderLinkAllEnabled = true;
        // Its last step, linking the device-change shortcuts, faults: this version's shortcut table has none.
        _ = linkAll.Link(DeviceRole.Game);

        Assert.All([RedirectionId.Chat, RedirectionId.Media, RedirectionId.Aux], id => Assert.Equal(speakers, redirections.GetDeviceId(id)));
        Assert.True(new LinkAllSettingRepository(_host.Get<IKeyValueService>()).IsRenderLinkAllEnabled);
        // A capture source links nothing, and its shortcuts step returns the list as it is.
        Assert.True(linkAll.Link(DeviceRole.ChatCapture).GetAwaiter().GetResult().IsEnabled);
    }

    [Fact]
    public void Finishing_onboarding_stores_it_sets_the_virtual_devices_up_and_announces_it_while_redirections_wait_for_it()
    {
        var onboarding = _host.Get<IOnboardingService>();
        var finished = 0;
        onboarding.OnboardingFinished += (_, _) => finished++;
        // Configuring redirections before onboarding has finished throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(onboarding.ConfigureRedirections);

        // An empty device map is enough to finish onboarding.
        onboarding.FinishOnboarding(new Dictionary<DeviceRole, string>());

        Assert.Equal(1, finished);
        Assert.True(new OnboardingRepository(_host.Get<IKeyValueService>()).IsOnboardingFinished);
        var vads = Devices.GetAudioDeviceList(State.All).Where(d => d.Role != DeviceRole.None).ToDictionary(d => d.Role, d => d.State);
        Assert.Equal(State.Active, vads[DeviceRole.Game]);
        // Game is expected to be active at once, while Aux is disabled asynchronously, hence the
        // poll.
        Assert.True(SpinWait.SpinUntil(() => Devices.GetAudioDeviceList(State.Disabled).Any(d => d.Role == DeviceRole.Aux), TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void The_heartbeat_goes_to_GG_once_a_day_with_the_state_of_each_virtual_device()
    {
        var posted = new List<JObject>();
        // Within this method gg is the loopback server, not the fixture; the posts arrive on
        // server threads, so the list is locked.
        using var gg = new LoopbackServer(app => app.MapPost("/analytics/track", async (HttpRequest request) =>
        {
            var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            if ((string?)body["event"] == "App Heartbeat") lock (posted) posted.Add(body);
        }));
        var clients = _host.Get<IHttpClientRepository>();
        clients.UnRegister("gg");
        clients.Register("gg", gg.Address, true);
        var game = Devices.GetAudioDeviceList(State.Active).Single(d => d.Role == DeviceRole.Game).ID;
        // Setting Game as the console default, disabling Aux and adding 3 minutes of Media render
        // use produce the Defaulted, Disabled and 00:03:00 values asserted below.
        Devices.SetAudioDeviceAsDefault(game, DeviceDefaultRoles.Console);
        Devices.SetDeviceState(Devices.GetAudioDeviceList(State.Active).Single(d => d.Role == DeviceRole.Aux).ID, false);
        _host.Get<ISonarDeviceUsagesSettingsRepository>().IncrementDuration(DeviceRole.Media, DeviceDataFlow.Render, TimeSpan.FromMinutes(3));
        var heartbeat = _host.Get<IHeartbeatService>();

        heartbeat.Start();
        Assert.True(SpinWait.SpinUntil(() => { lock (posted) return posted.Count > 0; }, TimeSpan.FromSeconds(5)));
        // A second Start on the same day must post nothing more, as the single post asserted below
        // shows.
        heartbeat.Start();
        Thread.Sleep(300);

        var properties = Assert.Single(posted)["properties"]!;
        Assert.Equal(("Defaulted", "Activated", "Disabled"), ((string?)properties["game"], (string?)properties["media"], (string?)properties["aux"]));
        Assert.Equal("00:03:00", (string?)properties["media_render_duration"]);
        // HEART_BEAT holds the date of the last post, compared here in UTC.
        Assert.Equal(DateTime.UtcNow.Date, DateTime.Parse(_host.Get<IKeyValueService>().GetSetting("HEART_BEAT").Value).ToUniversalTime().Date);
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Resolved from the host on each access.
    /// </summary>
    private IAudioDevicesInteropService Devices => _host.Get<IAudioDevicesInteropService>();
}
