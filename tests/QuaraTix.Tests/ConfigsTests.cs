/*
 * The tests run the configs services of a fresh engine: insert, update, delete and select, the
 * upgrade of stored configs, the clearing of old release versions when the service starts, the
 * application of selected configs to the audio repository, favourite ordering, and sharing through
 * a GG deep link. Several tests write config rows straight into the database through a
 * serializable transaction scope before the configs service is first resolved, so that the service
 * finds those rows when it is created. The sharing test replaces the config_sharing HTTP client
 * with a loopback server that keeps every posted config and serves it back by index.
 */
using System.Data;
using System.Net;
using System.Web;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Database;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Services.Configs;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.HttpClients.Repository;
using V1 = QuaraTix.Models.Configs.Types.V1;
using Entity = QuaraTix.Models.Entities;

namespace QuaraTix.Tests;

/// <summary>
/// Configs: the presets and user configs of each virtual device, their upgrade, application to the
/// audio engine, favourites, and sharing.
/// </summary>
public class ConfigsTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    private static readonly Guid GamePreset = QuaraTix.Services.Constants.Config.GameDefaultPresetId;

    [Fact]
    public void An_inserted_config_gets_the_latest_schema_and_defaults_and_is_then_updated_and_deleted()
    {
        using var engine = new EngineServices();
        var configs = engine.Get<IConfigsService>();

        // SchemaVersion -1 asks for the latest schema, 5 for a game config; the name is trimmed,
        // an image is assigned, and the favourite fields passed in are ignored, which leaves the
        // config unfavoured at position -1.
        var inserted = configs.InsertConfig(new Config { Name = " Night ", VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = -1, IsFavorite = true, FavoritePosition = 3 });
        Assert.Equal((5, "Night", "8.svg", false, -1), (inserted.SchemaVersion, inserted.Name, inserted.Image, inserted.IsFavorite, inserted.FavoritePosition));
        // With no Data given, a default GameConfig is stored, compared here through its
        // GlobalEnableState.
        Assert.True(((JObject)inserted.Data).ToObject<GameConfig>()!.GlobalEnableState == new GameConfig().GlobalEnableState);

        // An update does not make the config a favourite either; SetIsFavorite is used for that
        // below.
        configs.UpdateConfig(new Config(inserted) { Name = "Late night", IsFavorite = true });
        Assert.Equal(("Late night", false), (configs.GetConfig(inserted.Id).Name, configs.GetConfig(inserted.Id).IsFavorite));

        // DeleteConfig returns the configs that remain, and the deleted one is no longer among
        // them.
        Assert.DoesNotContain(configs.DeleteConfig(inserted.Id), c => c.Id == inserted.Id);
        Assert.DoesNotContain(configs.GetConfigs(null), c => c.Id == inserted.Id);
    }

    [Fact]
    public void A_config_from_another_schema_is_upgraded_on_insert_or_refused()
    {
        using var engine = new EngineServices();
        var configs = engine.Get<IConfigsService>();
        var v1 = new Config { Name = "Old", VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = 1, Data = JObject.FromObject(new V1.GameConfig()) };

        // A version 1 game config is upgraded to schema 5 when it is inserted.
        Assert.Equal(5, configs.InsertConfig(v1).SchemaVersion);
        // Schema 0 is refused as invalid, schema 6 as newer than the service knows, and an update
        // at the older schema 4 is refused instead of being upgraded.
        Assert.Throws<ArgumentException>(() => configs.InsertConfig(new Config { VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = 0 }));
        Assert.Throws<SchemaVersionTooBigException>(() => configs.InsertConfig(new Config { VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = 6 }));
        Assert.Throws<ArgumentException>(() => configs.UpdateConfig(new Config { VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = 4 }));
    }

    [Fact]
    public void UpgradeConfigs_brings_the_stored_configs_to_their_latest_schema_and_skips_one_that_fails()
    {
        using var engine = new EngineServices();
        var oldGame = Store(engine, VirtualAudioDevice.Game, 1, new V1.GameConfig());
        var oldChat = Store(engine, VirtualAudioDevice.ChatCapture, 1, new QuaraTix.Models.Configs.Types.V1.ChatCaptureConfig());
        var unknown = Store(engine, VirtualAudioDevice.Media, 2, new MediaConfig());
        var oldRender = Store(engine, VirtualAudioDevice.ChatRender, 1, new V1.ChatRenderConfig { Equalizer = new() { IsEnabled = true, OnekHz = 6 } });
        var configs = engine.Get<IConfigsService>();
        // Stored configs below their latest schema are not listed until they are upgraded.
        Assert.DoesNotContain(configs.GetConfigs(null), c => c.Id == oldGame || c.Id == oldChat || c.Id == unknown);

        configs.UpgradeConfigs();

        // The latest schema differs per device: 5 for Game, 6 for ChatCapture.
        Assert.Equal((5, 6), (configs.GetConfig(oldGame).SchemaVersion, configs.GetConfig(oldChat).SchemaVersion));
        // The Media config stored at schema 2 fails to upgrade and keeps its version, while the
        // others are still upgraded.
        Assert.Equal(2, configs.GetConfig(unknown).SchemaVersion);
        // The stored default data has the config's own old shape and is upgraded with it.
        var render = configs.GetConfig(oldRender);
        Assert.Equal(5, render.SchemaVersion);
        // The version 1 equalizer's 1 kHz band at +6 becomes the gain of filter 6 of the
        // parametric EQ.
        Assert.Equal(6, ((JObject)render.DefaultData).ToObject<ChatRenderConfig>()!.ParametricEQ.Filter6.Gain);
        var chatEq = ((JObject)configs.GetConfig(oldChat).Data).ToObject<ChatCaptureConfig>()!.ParametricEQ;
        // The upgraded chat capture EQ has a low shelf at filter 1 and a high shelf at filter 10.
        Assert.Equal((Filter.FilterType.LowShelving, Filter.FilterType.HighShelving), (chatEq.Filter1.Type, chatEq.Filter10.Type));
        // Only the two upgraded configs are listed; the one that failed stays hidden.
        Assert.Equal(2, configs.GetConfigs(null).Count(c => c.Id == oldGame || c.Id == oldChat || c.Id == unknown));
    }

    [Fact]
    public void Release_versions_older_than_the_last_two_minor_versions_are_cleared_when_the_service_starts()
    {
        using var engine = new EngineServices();
        var current = Store(engine, VirtualAudioDevice.Game, 5, new GameConfig(), releaseVersion: "1.5.0");
        var previous = Store(engine, VirtualAudioDevice.Game, 5, new GameConfig(), releaseVersion: "1.4.2");
        var older = Store(engine, VirtualAudioDevice.Game, 5, new GameConfig(), releaseVersion: "1.3.9");
        var unreadable = Store(engine, VirtualAudioDevice.Game, 5, new GameConfig(), releaseVersion: "soon");

        var configs = engine.Get<IConfigsService>();

        // 1.5.0 and 1.4.2 keep their release version, while 1.3.9 and the unreadable "soon" have
        // it cleared.
        Assert.Equal(["1.5.0", "1.4.2", null, null], new[] { current, previous, older, unreadable }.Select(id => configs.GetConfig(id).ReleaseVersion));
        using var nextMajor = new EngineServices();
        Store(nextMajor, VirtualAudioDevice.Game, 5, new GameConfig(), releaseVersion: "2.0.0");
        // A stored 2.0.0 release, of a new major version, makes the service throw
        // NotImplementedException when it is created.
        Assert.Throws<NotImplementedException>(() => nextMajor.Get<IConfigsService>());
    }

    [Fact]
    public void Selecting_a_config_applies_it_to_the_audio_engine_and_deleting_it_falls_back_to_the_default_preset()
    {
        using var engine = new EngineServices();
        var configs = engine.Get<IConfigsService>();
        var selected = new List<Guid>();
        configs.ConfigSelected += (_, e) => selected.Add(e.Id);
        var loud = configs.InsertConfig(new Config { Name = "Loud", VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = -1, Data = Bass(true, 6) });

        configs.SelectConfig(loud.Id);
        Assert.Equal(loud.Id, configs.GetSelectedConfig(VirtualAudioDevice.Game).Id);
        // Selecting applies the config's bass boost to the repository's Game channel, and updating
        // the selected config applies the new gain 3.
        Assert.Equal((true, 6f), (engine.Get<IAudioRepository>().GetBassBoostState("Game"), engine.Get<IAudioRepository>().GetBassBoostGain("Game")));
        configs.UpdateConfig(new Config(configs.GetConfig(loud.Id)) { Data = Bass(true, 3) });
        Assert.Equal(3f, engine.Get<IAudioRepository>().GetBassBoostGain("Game"));

        configs.DeleteConfig(loud.Id);
        // Deleting the selected config selects the game default preset, which has bass boost off,
        // and raises ConfigSelected a second time.
        Assert.Equal(GamePreset, configs.GetSelectedConfig(VirtualAudioDevice.Game).Id);
        Assert.False(engine.Get<IAudioRepository>().GetBassBoostState("Game"));
        Assert.Equal([loud.Id, GamePreset], selected);
    }

    [Fact]
    public void The_selected_configs_are_applied_to_the_audio_engine_at_start()
    {
        using var engine = new EngineServices();
        StoreSelected(engine, VirtualAudioDevice.Game, new GameConfig { BassBoostState = new StateWithFloatValue(true, 4) });
        StoreSelected(engine, VirtualAudioDevice.Media, new MediaConfig { BassBoostState = new StateWithFloatValue(true, 2) });

        // Each device's selected config is applied; Aux stays at gain 0 because its default preset
        // is left unchanged here.
        engine.Get<IAudioSettingApplicationService>().InitializeSelectedConfigsInAGS();

        var repository = engine.Get<IAudioRepository>();
        Assert.Equal((4f, 2f, 0f), (repository.GetBassBoostGain("Game"), repository.GetBassBoostGain("Media"), repository.GetBassBoostGain("Aux")));
    }

    [Fact]
    public void Favourites_are_appended_limited_to_nine_and_renumbered_when_one_leaves()
    {
        using var engine = new EngineServices();
        var configs = engine.Get<IConfigsService>();
        var ids = Enumerable.Range(0, 10).Select(i => configs.InsertConfig(new Config { Name = $"c{i}", VirtualAudioDevice = VirtualAudioDevice.Aux, SchemaVersion = -1 }).Id).ToList();

        ids.ForEach(id => configs.SetIsFavorite(id, true));
        // The tenth favourite is refused because nine is the limit, and the Aux option then
        // reports IsFavoriteLimitReached.
        Assert.False(configs.GetConfig(ids[9]).IsFavorite);
        Assert.True(configs.Options.Single(o => o.VirtualAudioDevice == VirtualAudioDevice.Aux).IsFavoriteLimitReached);
        configs.SetIsFavorite(ids[2], false);
        configs.DeleteConfig(ids[5]);

        // Unfavouring c2 and deleting c5 renumber the rest without gaps as 0, 1, 2, 3, 4, 5, 6; c9
        // never joined, and the deleted c5 reads -1 through SingleOrDefault.
        Assert.Equal([0, 1, -1, 2, 3, -1, 4, 5, 6, -1], ids.Select(id => configs.GetConfigs(VirtualAudioDevice.Aux).SingleOrDefault(c => c.Id == id)?.FavoritePosition ?? -1));
        Assert.NotEmpty(engine.SentData("SONAR_EVENT_FAVORITE_CONFIGS_UPDATED"));
    }

    [Fact]
    public void A_favourite_moves_between_slots_and_only_favourites_move()
    {
        using var engine = new EngineServices();
        var configs = engine.Get<IConfigsService>();
        var ids = Enumerable.Range(0, 5).Select(i => configs.InsertConfig(new Config { Name = $"c{i}", VirtualAudioDevice = VirtualAudioDevice.Media, SchemaVersion = -1 }).Id).ToList();
        ids.Take(4).ToList().ForEach(id => configs.SetIsFavorite(id, true));

        // Slot 7 lies past the last of the four favourites, so c0 goes to the end at 3 and the
        // others move up to 0, 1 and 2.
        configs.SetFavoritePosition(ids[0], 7);
        Assert.Equal([3, 0, 1, 2], ids.Take(4).Select(id => configs.GetConfig(id).FavoritePosition));
        // c3 moves from 2 to 1, which pushes c2 from 1 down to 2.
        configs.SetFavoritePosition(ids[3], 1);

        Assert.Equal([3, 0, 2, 1], ids.Take(4).Select(id => configs.GetConfig(id).FavoritePosition));
        // A config that is not a favourite cannot be placed, and slot 9 lies beyond the nine slots
        // 0 to 8, so it throws even though 7 was accepted.
        Assert.Throws<InvalidOperationException>(() => configs.SetFavoritePosition(ids[4], 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => configs.SetFavoritePosition(ids[0], 9));
    }

    [Fact]
    public async Task A_config_is_shared_as_a_GG_deep_link_and_imported_back_from_it()
    {
        using var engine = new EngineServices(gg);
        using var sharing = new SharingService();
        var clients = engine.Get<IHttpClientRepository>();
        // The registered config_sharing client is replaced with one aimed at the loopback
        // SharingService.
        clients.UnRegister("config_sharing");
        clients.Register("config_sharing", sharing.Address, false);
        var configs = engine.Get<IConfigsService>();
        var shared = configs.InsertConfig(new Config { Name = "Mine", VirtualAudioDevice = VirtualAudioDevice.Game, SchemaVersion = -1, Data = Bass(true, 5) });

        var deepLink = await engine.Get<IConfigsExportService>().ExportAsync(shared.Id, "Shared name");

        Assert.StartsWith("ss://sonar/", deepLink);
        var hash = HttpUtility.ParseQueryString(new Uri("http://x/" + Uri.UnescapeDataString(deepLink["ss://sonar/".Length..])).Query)["url"]!;
        var imported = await engine.Get<IConfigsImportService>().GetConfigAsync(HttpUtility.UrlEncode(hash));
        // The import carries the name given at export, not the config's own name "Mine".
        Assert.Equal(("Shared name", VirtualAudioDevice.Game, 5), (imported.Metadata.Name, imported.Data.VirtualAudioDevice, imported.Data.SchemaVersion));
        Assert.Equal(5f, (float)((JObject)imported.Data.Data)["bassBoostState"]!["value"]!);
        // With Fail set the server answers 500, which the export surfaces as WebServiceException.
        sharing.Fail = true;
        await Assert.ThrowsAsync<WebServiceException>(() => engine.Get<IConfigsExportService>().ExportAsync(shared.Id, null!));
    }

    /// <summary>
    /// Game config data with the given bass boost state and gain, in the JObject form that
    /// Config.Data takes here.
    /// </summary>
    private static JObject Bass(bool isEnabled, float gain) =>
        JObject.FromObject(new GameConfig { BassBoostState = new StateWithFloatValue(isEnabled, gain) });

    /// <summary>
    /// A config stored as an earlier version of the program or the installed presets left it.
    /// </summary>
    /// <summary>
    /// Settings stored in the config a new database selects for the device (its default preset).
    /// </summary>
    private static void StoreSelected(EngineServices engine, VirtualAudioDevice vad, object data)
    {
        // Include loads IsSelected so that Single can pick the one config of the device that is
        // selected.
        using var scope = engine.Get<IDbContextScopeFactory>().CreateWithTransaction(IsolationLevel.Serializable);
        scope.DbContexts.Get<IQuaraTixDbContext>().Configs.Include(c => c.IsSelected).Single(c => c.VirtualAudioDevice == vad && c.IsSelected != null).Data = JsonConvert.SerializeObject(data);
        scope.SaveChanges();
    }

    /// <summary>
    /// Data and DefaultData get the same JSON, so both are in the old shape that the upgrade has to
    /// convert; position -1 marks the config as no favourite.
    /// </summary>
    private static Guid Store(EngineServices engine, VirtualAudioDevice vad, int schemaVersion, object data, string? releaseVersion = null)
    {
        using var scope = engine.Get<IDbContextScopeFactory>().CreateWithTransaction(IsolationLevel.Serializable);
        var json = JsonConvert.SerializeObject(data);
        var config = new Entity.Config { Id = Guid.NewGuid(), Name = "stored", VirtualAudioDevice = vad, SchemaVersion = schemaVersion, Data = json, DefaultData = json, ReleaseVersion = releaseVersion, FavoritePosition = -1 };
        scope.DbContexts.Get<IQuaraTixDbContext>().Configs.Add(config);
        scope.SaveChanges();
        return config.Id;
    }

    /// <summary>
    /// The config sharing service and its CDN, which are not here: a loopback server that keeps
    /// what is shared and serves it back.
    /// </summary>
    private sealed class SharingService : IDisposable
    {
        /// <summary>
        /// Posted bodies in arrival order; the number in a share URL is an index into this list.
        /// </summary>
        private readonly List<string> _shared = [];
        private readonly LoopbackServer _server;

        public SharingService() => _server = new LoopbackServer(app =>
        {
            app.MapPost("/", async (HttpRequest request) =>
            {
                // Fail is checked before storing, so a failed post adds nothing to the list.
                if (Fail) return Results.StatusCode(500);
                _shared.Add(await new StreamReader(request.Body).ReadToEndAsync());
                // The first post gets {Address}shared/0, which the GET route below serves back as
                // JSON.
                return Results.Json(new { shareUrl = $"{Address}shared/{_shared.Count - 1}" });
            });
            app.MapGet("/shared/{index:int}", (int index) => Results.Text(_shared[index], "application/json"));
        });

        public Uri Address => _server.Address;

        public bool Fail { get; set; }

        public void Dispose() => _server.Dispose();
    }
}
