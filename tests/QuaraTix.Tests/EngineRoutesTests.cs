/*
 * Drives the running engine's HTTP routes and its /sock websocket through the EngineHost fixture,
 * one process shared by the whole class in the non-parallel engine collection. State persists
 * between tests, so tests restore what they change, such as the mode. Ok asserts a status below
 * 300 and parses the JSON body. Call gives the raw status and body for expected failures. Speakers
 * is the speakers endpoint ID, escaped for use as a route segment.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;

namespace QuaraTix.Tests;

// One engine, started as the README starts it, for all the route groups of 010.
[Collection(EngineHost.Collection)]
public class EngineRoutesTests(EngineHost engine) : IClassFixture<EngineHost>
{
    /// <summary>
    /// EscapeDataString percent-encodes the braces. The answers carry the ID unescaped, as the
    /// assertions compare.
    /// </summary>
    private static readonly string Speakers = Uri.EscapeDataString("{0.0.0.00000000}.{speakers}");

    [Fact]
    public async Task The_mode_is_set_and_read_back_and_an_unknown_mode_is_refused()
    {
        Assert.Equal("stream", (string)await engine.Ok("PUT", "/Mode/stream"));
        Assert.Equal("stream", (string)await engine.Ok("GET", "/Mode"));

        // An unknown mode gets 400, and the mode is then set back to classic for the other tests.
        Assert.Equal(HttpStatusCode.BadRequest, (await engine.Call("PUT", "/Mode/bogus")).Status);
        await engine.Ok("PUT", "/Mode/classic");
    }

    [Fact]
    public async Task Applications_are_added_renamed_and_removed()
    {
        // The model's fields go as query parameters prefixed with application.; the id in the
        // answer is used for the rename and the delete.
        var added = await engine.Ok("POST", "/Applications/doom?application.Name=Doom&application.ExectuablePath=/games/doom/doom.exe");
        var id = (string)added["id"];

        var renamed = await engine.Ok("PUT", $"/Applications/doom?application.Id={id}&application.Name=Doom%20II");
        Assert.Equal("Doom II", (string)renamed["name"]);
        Assert.Contains((await engine.Ok("GET", "/Applications")).AsArray(), a => (string)a["id"] == id && (string)a["name"] == "Doom II");

        await engine.Ok("DELETE", $"/Applications/{id}");
        Assert.DoesNotContain((await engine.Ok("GET", "/Applications")).AsArray(), a => (string)a["id"] == id);
    }

    [Fact]
    public async Task Redirections_take_the_device_given_and_an_unknown_headset_is_not_found()
    {
        // PUT sets the Game redirection's device, and DELETE clears it to an empty ID.
        Assert.Equal("{0.0.0.00000000}.{speakers}", (string)(await engine.Ok("PUT", $"/ClassicRedirections/game/deviceId/{Speakers}"))["deviceId"]);
        Assert.Equal("", (string)(await engine.Ok("DELETE", "/ClassicRedirections/game/deviceId"))["deviceId"]);

        await engine.Ok("PUT", $"/StreamRedirections/streaming/deviceId/{Speakers}");
        // Disabling game on the streaming redirection keeps its device and marks game as disabled
        // in the status list.
        var streaming = await engine.Ok("PUT", "/StreamRedirections/streaming/redirections/game/isEnabled/false");
        Assert.Equal("{0.0.0.00000000}.{speakers}", (string)streaming["deviceId"]);
        Assert.Contains(streaming["status"].AsArray(), s => (string)s["role"] == "game" && !(bool)s["isEnabled"]);

        // An unknown headset gets 404 with exactly this error body.
        var (status, body) = await engine.Call("PUT", "/v1/Redirection/target/No%20Such%20Headset/render");
        Assert.Equal((HttpStatusCode.NotFound, """{"error":"Device 'No Such Headset' not found."}"""), (status, body));
    }

    [Fact]
    public async Task Volumes_are_set_and_read_back()
    {
        // Device volumes are those of the redirections' devices.
        await engine.Ok("PUT", $"/ClassicRedirections/media/deviceId/{Speakers}");
        // The answer to a classic game volume change holds the new value under
        // devices.Game.classic.volume.
        Assert.Equal(0.5, (double)(await engine.Ok("PUT", "/VolumeSettings/classic/game/Volume/0.5"))["devices"]["Game"]["classic"]["volume"]);
        Assert.Equal(0.25, (double)await engine.Ok("PUT", $"/VolumeSettings/devices/{Speakers}/volume/0.25"));
        Assert.Contains((await engine.Ok("GET", "/VolumeSettings/devices/volumes")).AsArray(), d => (double)d["volume"] == 0.25);
        // The LineOut volume is set and then read back through its own route.
        Assert.Equal(0.4, (double)await engine.Ok("PUT", "/DeviceOut/volume/LineOut/0.4"));
        Assert.Equal(0.4, (double)await engine.Ok("GET", "/DeviceOut/volume/LineOut"));

        // Classic is restored before the assertion, so a failing check does not leave the engine
        // in stream mode.
        await engine.Ok("PUT", "/Mode/stream");
        var streamer = await engine.Ok("PUT", "/VolumeSettings/streamer/streaming/game/volume/0.3");
        await engine.Ok("PUT", "/Mode/classic");

        Assert.Equal(0.3, (double)streamer["devices"]["Game"]["stream"]["Streaming"]["volume"], 3);
    }

    [Fact]
    public async Task Fallback_and_link_all_settings_change()
    {
        Assert.True((bool)await engine.Ok("PUT", "/FallbackSettings/isEnabled/true"));
        Assert.True((bool)await engine.Ok("GET", "/FallbackSettings/isEnabled"));
        // Excluding and then including Speakers for game flips isExcluded on the first entry of
        // each answer.
        Assert.True((bool)(await engine.Ok("PUT", $"/FallbackSettings/excludeDevice/game/{Speakers}"))[0]["isExcluded"]);
        Assert.False((bool)(await engine.Ok("PUT", $"/FallbackSettings/includeDevice/game/{Speakers}"))[0]["isExcluded"]);

        // Unlink answers false, and the render link-all query then reads false.
        Assert.False((bool)await engine.Ok("PUT", "/LinkAll/unlink"));
        Assert.False((bool)await engine.Ok("GET", "/LinkAll/isRenderLinkAllEnabled"));
    }

    [Fact]
    public async Task Onboarding_finishes_with_the_devices_given_and_starts_the_redirections()
    {
        // Onboarding is posted with game and chatCapture devices and then configured. After that,
        // status reports onboarding done and the game redirection runs.
        await engine.Ok("POST", "/Onboarding", """{"devices":{"game":"{0.0.0.00000000}.{speakers}","chatCapture":"{0.0.1.00000000}.{microphone}"}}""");
        await engine.Ok("PUT", "/v1/Onboarding/configure");

        Assert.True((bool)(await engine.Ok("GET", "/Onboarding"))["finished"]);
        Assert.True((bool)(await engine.Ok("GET", "/v1/Status"))["isOnboardingDone"]);
        Assert.Contains((await engine.Ok("GET", "/ClassicRedirections")).AsArray(), r => (string)r["id"] == "game" && (bool)r["isRunning"]);
    }

    [Fact]
    public async Task Overlays_and_keyboard_shortcuts_are_kept_by_GG()
    {
        // The start registered the engine's overlays with GG.
        Assert.Contains((await engine.Ok("GET", "/Overlays"))["settings"].AsArray(), o => (string)o["name"] == "volumeOverlay");
        // Disabling volumeOverlay shows up as disabled in the next overlay list.
        await engine.Ok("PUT", "/Overlays/volumeOverlay/isEnabled/false");
        Assert.Contains((await engine.Ok("GET", "/Overlays"))["settings"].AsArray(), o => (string)o["name"] == "volumeOverlay" && !(bool)o["isEnabled"]);

        // Shortcut 18 is created first. The PUT to render/volumeUp must then list id 18 with
        // ctrl+shift+u.
        await engine.Ok("POST", "/KeyboardShortcuts", """{"id":18,"trigger_data":"ctrl+alt+up","default_trigger":"ctrl+alt+up"}""");
        var shortcuts = await engine.Ok("PUT", "/KeyboardShortcuts/render/volumeUp/ctrl+shift+u");
        Assert.Contains(shortcuts.AsArray(), s => (int)s["id"] == 18 && (string)s["trigger_data"] == "ctrl+shift+u");
    }

    [Fact]
    public async Task Presets_features_quickset_alerts_devices_and_system_settings_answer()
    {
        // The game preset list must contain the preset with this fixed id.
        Assert.Contains((await engine.Ok("GET", "/Presets/game")).AsArray(), p => (string)p["id"] == "bff7e90b-03db-49ea-bf29-10a909825c0d");
        Assert.Equal("BuiltInEq", (string)(await engine.Ok("GET", "/Features/builtInEq"))["id"]);
        Assert.Equal("default", (string)(await engine.Ok("GET", "/Quickset/selected"))["id"]);
        // The alert is not shown here, and snoozing it is still accepted.
        Assert.False((bool)(await engine.Ok("GET", "/SnoozableAlert/targetDeviceAlert"))["shouldShow"]);
        await engine.Ok("PUT", "/SnoozableAlert/snoozeTargetDeviceAlert");
        // GG names no eligible headset here.
        Assert.Equal(HttpStatusCode.NoContent, (await engine.Call("GET", "/SteelseriesDevice/firstDevice")).Status);
        Assert.Equal(HttpStatusCode.NoContent, (await engine.Call("POST", "/SystemSettings/audioApplicationVolume/show")).Status);
    }

    [Fact]
    public async Task The_chat_mix_balance_is_set_only_while_game_and_chat_go_to_one_device()
    {
        // With chat cleared and game on Speakers, the chat mix is refused with 403. Once render
        // also goes to Speakers, it is accepted.
        await engine.Ok("DELETE", "/ClassicRedirections/chat/deviceId");
        await engine.Ok("PUT", $"/ClassicRedirections/game/deviceId/{Speakers}");
        Assert.Equal(HttpStatusCode.Forbidden, (await engine.Call("PUT", $"/v1/ChatMix?balance=0.5&correlationId={Guid.NewGuid()}")).Status);

        await engine.Ok("PUT", $"/ClassicRedirections/render/deviceId/{Speakers}");
        var id = Guid.NewGuid().ToString();
        var chatMix = await engine.Ok("PUT", $"/v1/ChatMix?balance=0.25&correlationId={id}");

        // The answer echoes the correlationId as id. The balance is rounded to 3 places before
        // being compared with 0.25.
        Assert.Equal((id, "enabled", 0.25), ((string)chatMix["id"], (string)chatMix["state"], Math.Round((double)chatMix["balance"], 3)));
        Assert.Equal(0.25, Math.Round((double)(await engine.Ok("GET", "/v1/ChatMix"))["balance"], 3));
    }

    [Fact]
    public async Task A_setting_change_is_pushed_on_sock()
    {
        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://{engine.Api.BaseAddress!.Authority}/sock"), CancellationToken.None);
        var buffer = new byte[16384];
        // The engine adds the socket to those it sends to just after the handshake: the redirection
        // is set again until the socket hears of it.
        var first = socket.ReceiveAsync(buffer, CancellationToken.None);
        // Up to 40 tries of 500 ms each, about 20 seconds. Each try sets the media redirection
        // again and stops as soon as the first receive completes.
        for (var tries = 0; tries < 40; tries++)
        {
            await engine.Ok("PUT", $"/ClassicRedirections/media/deviceId/{Speakers}");
            if (await Task.WhenAny(first, Task.Delay(500)) == first) break;
        }

        // Frames of up to 16384 bytes are read until one holds both the volumes update event and
        // 0.6, or until the 20-second token cancels the read.
        await engine.Ok("PUT", $"/VolumeSettings/devices/{Speakers}/volume/0.6");

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        string message;
        do
        {
            var received = await socket.ReceiveAsync(buffer, timeout.Token);
            message = Encoding.UTF8.GetString(buffer, 0, received.Count);
        }
        while (!(message.Contains("SONAR_EVENT_DEVICE_VOLUMES_UPDATE") && message.Contains("\"volume\":0.6")));
    }

    [Fact]
    public async Task Errors_are_answered_through_the_error_route()
    {
        // Calling /error directly gets 403 with the global handler's message.
        Assert.Equal((HttpStatusCode.Forbidden, """{"error":"Global error handler: user call to non-public api"}"""), await engine.Call("GET", "/error"));
        // The service's ArgumentException gives 400 with its message.
        var (status, body) = await engine.Call("GET", "/Features/unknown");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.StartsWith("{\"error\":\"unsupported feature id", body);
        // A plain GET on /sock, without the websocket handshake, gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await engine.Call("GET", "/sock")).Status);
    }
}
