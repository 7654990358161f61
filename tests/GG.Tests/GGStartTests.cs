/*
 * Tests against a started GG process. GGRoutesTests shares one GGProcess for the whole class
 * through IClassFixture and sends HTTP requests with gg.Http and websocket connections with
 * gg.Connect. GGStartRulesTests starts a GGProcess of its own in each start-rule test, and it also
 * runs the shutdown stack inside a GGServicesHost. Many checks search gg.Log() for lines GG
 * writes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GG.Services.Shutdown;

namespace GG.Tests;

/// <summary>
/// Putting both classes in this one collection makes xUnit run their tests one after another
/// instead of in parallel.
/// </summary>
[CollectionDefinition("GG process")]
public class GGProcessCollection;

/// <summary>GG's routes, each group on one GG started for the class.</summary>
[Collection("GG process")]
public class GGRoutesTests(GGProcess gg) : IClassFixture<GGProcess>
{
    /// <summary>
    /// Used as the shortcut in the coach config body. It is compared, after parsing, with the
    /// trigger_data that /keyboardShortcuts returns.
    /// </summary>
    private const string Shortcut = """{"type":1,"page":7,"hidCode":10,"modifier":1,"direction":0}""";

    private Task<HttpResponseMessage> Post(string path, string json) =>
        gg.Http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));

    /// <summary>
    /// bool.ToString gives "True" or "False", and ToLower turns them into the JSON literals true
    /// and false. In the $$ raw string, double braces interpolate and single braces stay literal.
    /// </summary>
    private Task<HttpResponseMessage> PutCoach(bool enabled) =>
        gg.Http.PutAsync("/v1/aimTools/performanceCoach/config", new StringContent($$"""{"enabled":{{enabled.ToString().ToLower()}},"shortcut":{{Shortcut}}}""", Encoding.UTF8, "application/json"));

    [Fact]
    public async Task GG_answers_on_both_servers_writes_its_address_loads_device_modules_and_hands_unknown_routes_to_old_GG()
    {
        var coreProps = JsonNode.Parse(File.ReadAllText(Path.Combine(gg.DataPath, "coreProps.json")))!;
        // GG writes its loopback address and port into coreProps.json in its data folder, so the
        // value must match the port the fixture reports.
        Assert.Equal($"127.0.0.1:{gg.Port}", coreProps["ggEncryptedAddress"]!.GetValue<string>());
        Assert.Equal("""{"healthCheck":{"status":true,"db_read":true}}""", await gg.Http.GetStringAsync("/healthCheck"));
        Assert.Equal("en_US", (await gg.Http.GetFromJsonAsync<JsonNode>("/locale"))!["locale"]!["iso"]!.GetValue<string>());
        using var external = new HttpClient();
        // A plain GET without websocket upgrade headers on the external socket route is answered
        // with 400, which shows that the external server is listening.
        Assert.Equal(HttpStatusCode.BadRequest, (await external.GetAsync($"http://127.0.0.1:{gg.ExternalPort}/externalSock")).StatusCode);
        // The device module is loaded during start and is only seen through this log line.
        Assert.Contains("Loading module 'testModule' (version 1.0.0) for VID=0x1038, PID=0x1234", gg.Log());
    }

    [Fact]
    public async Task The_performance_coach_config_is_stored_and_its_shortcut_sent_to_old_GG()
    {
        var put = await PutCoach(true);
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);
        Assert.True((await put.Content.ReadFromJsonAsync<JsonNode>())!["enabled"]!.GetValue<bool>());
        Assert.True((await gg.Http.GetFromJsonAsync<JsonNode>("/v1/aimTools/performanceCoach/config"))!["enabled"]!.GetValue<bool>());

        var shortcuts = (await gg.Http.GetFromJsonAsync<JsonNode>("/keyboardShortcuts"))!["keyboardShortcuts"]!.AsArray();
        // Shortcut id 74 must carry trigger_data that, once parsed, equals Shortcut. The two are
        // compared as JSON nodes, not as text.
        Assert.Contains(shortcuts, s => s!["id"]!.GetValue<int>() == 74 && JsonNode.DeepEquals(JsonNode.Parse(s["trigger_data"]!.GetValue<string>()), JsonNode.Parse(Shortcut)));
    }

    [Fact]
    public async Task Tray_menus_notifications_and_icon_states_are_taken_and_bad_payloads_refused()
    {
        const string item = """{"uuid":"u1","text":"Recording","style":{"checkmark":true,"grayedOut":false,"clickDisabled":false,"menuBitmap":0}}""";
        Assert.Equal(HttpStatusCode.OK, (await Post("/taskbar/setMenu", $$"""{"key":"rec","menuItem":{{item}}}""")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post("/taskbar/clearMenu", """{"key":"rec"}""")).StatusCode);
        // Clearing the same key a second time fails: the response is 500 with an error message in
        // the body.
        var again = await Post("/taskbar/clearMenu", """{"key":"rec"}""");
        Assert.Equal(HttpStatusCode.InternalServerError, again.StatusCode);
        Assert.Equal("Error clearing Taskbar Context Menu", (await again.Content.ReadFromJsonAsync<JsonNode>())!["error"]!.GetValue<string>());
        // A null menuItem is refused with 422 and does not reach the handler.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await Post("/taskbar/setMenu", """{"key":"rec","menuItem":null}""")).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await Post("/notification", """{"title":"Clip saved","text":"Saved","onClickMode":1}""")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post("/taskbar/icon", """{"hoverText":"Recording","isRecording":true}""")).StatusCode);
        // A string where a bool is expected is refused in the same way.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await Post("/taskbar/icon", """{"hoverText":"Recording","isRecording":"yes"}""")).StatusCode);
    }

    [Fact]
    public async Task Universal_triggers_are_deployed_and_a_trigger_without_its_combination_fails()
    {
        const string triggers = """[{"trigger":{"type":1,"page":7,"hidCode":4,"modifier":2,"direction":0,"supportsModifiers":1},"targetId":12,"kind":0,"tie":1}]""";
        Assert.Equal(HttpStatusCode.OK, (await Post("/universalTriggers/add", triggers)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post("/universalTriggers/remove", triggers)).StatusCode);
        // clear accepts an empty body.
        Assert.Equal(HttpStatusCode.OK, (await Post("/universalTriggers/clear", "")).StatusCode);
        // An entry with only targetId lacks the trigger combination, and the route answers 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await Post("/universalTriggers/add", """[{"targetId":1}]""")).StatusCode);
    }

    [Fact]
    public async Task Sub_app_events_reach_both_websockets_and_the_external_socket_forwards_to_GG()
    {
        using var sock = await gg.Connect($"wss://127.0.0.1:{gg.Port}/sock");
        using var eventing = await gg.Connect($"wss://127.0.0.1:{gg.Port}/eventing");
        // Enabling and then disabling the coach produces sub-app events. The test waits for the
        // disable event on each socket.
        await PutCoach(true);
        await PutCoach(false);
        foreach (var socket in new[] { sock, eventing })
        {
            JsonNode message;
            // Other events, such as the enable event, are read and skipped until
            // EVENT_SUB_APP_DISABLE arrives, and each socket is read on its own.
            do message = await GGProcess.Receive(socket);
            while (message["event"]!.GetValue<string>() != "EVENT_SUB_APP_DISABLE");
            Assert.Equal("performanceCoach", message["data"]!["subAppName"]!.GetValue<string>());
        }

        using var external = await gg.Connect($"ws://127.0.0.1:{gg.ExternalPort}/externalSock");
        // The first message on a new external connection is EVENT_NEW_CLIENT_CONNECTED, so it is
        // read before anything is sent.
        Assert.Equal("EVENT_NEW_CLIENT_CONNECTED", (await GGProcess.Receive(external))["event"]!.GetValue<string>());
        await external.SendAsync(Encoding.UTF8.GetBytes("""{"event":"EVENT_FROM_OUTSIDE","data":{}}"""), WebSocketMessageType.Text, true, default);
        // Logged once by the external manager and once by GG's, which it is forwarded to.
        GGServicesHost.WaitUntil(() => Regex.Matches(gg.Log(), "event EVENT_FROM_OUTSIDE from connection").Count == 2, 20);
    }
}

/// <summary>The start's rules, each on a GG of its own.</summary>
[Collection("GG process")]
public class GGStartRulesTests
{
    [Fact]
    public void A_second_instance_hands_its_deep_link_to_the_running_GG_and_exits()
    {
        using var gg = new GGProcess();
        // Run starts a second GG process with these arguments while the first is still running.
        using var second = gg.Run("-deepLink", "gg://clips");

        // The second process must end within 30 seconds with exit code 0.
        Assert.True(second.WaitForExit(30_000));
        Assert.Equal(0, second.ExitCode);
        // The deep link reaches the running GG, which passes it to its old GG client.
        GGServicesHost.WaitUntil(() => gg.Log().Contains("OldGG client start 1, args: [gg://clips]"), 20);
    }

    [Fact]
    public void A_stop_signal_runs_the_shutdown_stack_in_reverse_order_and_GG_ends_cleanly()
    {
        using var gg = new GGProcess();

        // Stop returns the process's exit code, and 0 means the shutdown completed.
        Assert.Equal(0, gg.Stop());

        var log = gg.Log();
        // The completed handlers must match this list exactly and in this order, so adding,
        // removing or reordering a shutdown handler changes this expectation.
        Assert.Equal(
            ["Stop Window Event Service", "Dispose Taskbar Service", "Dispose Foreground App Detection Service", "Unsubscribe Focus Window Events",
             "Unsubscribe Power Events", "Flush Analytics", "Dispose Performance Coach Service", "SubAppsService", "Trigger Quit Event"],
            Regex.Matches(log, "Shutdown handler (.+) completed").Select(m => m.Groups[1].Value));
        // Old GG is stopped as part of the same shutdown and also exits with code 0.
        Assert.Contains("process oldGG stopped (exit code 0)", log);
    }

    [Fact]
    public void A_failing_shutdown_handler_leaves_the_other_handlers_and_the_exit_to_run()
    {
        using var host = new GGServicesHost();
        var shutdown = host.Get<IShutdownStackService>();
        var ran = false;
        // The throwing handler is pushed after "records". ran being true, together with Exited,
        // shows that the exception stopped neither the other handler nor the exit.
        shutdown.Push("records", () => ran = true);
        shutdown.Push("fails", () => throw new InvalidOperationException("handler failed"));

        shutdown.Shutdown(ShutdownReasons.API);

        Assert.True(ran);
        // The exit callback may run after Shutdown returns, so the test polls for it.
        GGServicesHost.WaitUntil(() => host.Exited);
    }
}
