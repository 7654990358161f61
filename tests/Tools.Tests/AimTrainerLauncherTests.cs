/*
 * Tests the aim trainer launcher's analytics and path preservation. AnalyticsService gets its
 * client from an IHttpClientFactory and posts events to GG_SERVER_ADDRESS plus analytics/track, or
 * sends nothing when the variable is unset. PreservePathInfo moves a file or folder to a temporary
 * path and moves it back, and does nothing for a missing path.
 */
using System.Text.Json;
using AimTrainer.Launcher;
using AimTrainer.Launcher.Analytics;

namespace Tools.Tests;

public class AimTrainerLauncherTests
{
    // Hands out clients whose requests are recorded instead of sent.
    private class RecordingFactory : HttpMessageHandler, IHttpClientFactory
    {
        public readonly List<string> Clients = new();
        public readonly List<(HttpRequestMessage Request, string Body)> Requests = new();

        public HttpClient CreateClient(string name)
        {
            Clients.Add(name);
            // Passing false leaves the shared handler undisposed when a client is disposed.
            return new HttpClient(this, false);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read inside the handler, before the caller can dispose the request
            // content.
            Requests.Add((request, await request.Content.ReadAsStringAsync(cancellationToken)));
            return new HttpResponseMessage(System.Net.HttpStatusCode.OK);
        }
    }

    [Fact]
    public async Task SendEventAsync_posts_the_event_as_JSON_to_the_servers_analytics_track()
    {
        var factory = new RecordingFactory();
        var launched = new LauncherEvent("Launcher Started");
        launched.Properties["source"] = "test";
        // The variable is process-wide, so it is cleared in finally to keep it from leaking into
        // the next test.
        Environment.SetEnvironmentVariable("GG_SERVER_ADDRESS", "https://localhost:6327/");
        try
        {
            await new AnalyticsService(factory).SendEventAsync(launched);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GG_SERVER_ADDRESS", null);
        }

        // Exactly one client is created, named "gg_signed".
        Assert.Equal(new[] { "gg_signed" }, factory.Clients);
        var (request, body) = Assert.Single(factory.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        // The path is resolved against the address, whose trailing slash keeps the
        // /analytics/track segment under the root.
        Assert.Equal("https://localhost:6327/analytics/track", request.RequestUri.ToString());
        Assert.Equal("application/json", request.Content.Headers.ContentType.MediaType);
        var json = JsonDocument.Parse(body).RootElement;
        Assert.Equal("Launcher Started", json.GetProperty("event").GetString());
        Assert.Equal("test", json.GetProperty("properties").GetProperty("source").GetString());
    }

    [Fact]
    public async Task SendEventAsync_drops_the_event_when_no_server_address_is_set()
    {
        var factory = new RecordingFactory();

        // No address is set, so the event is dropped without any request.
        await new AnalyticsService(factory).SendEventAsync(new LauncherEvent("Launcher Started"));

        Assert.Empty(factory.Requests);
    }

    [Fact]
    public void Preserve_moves_a_file_and_a_folder_aside_and_Recover_brings_them_back()
    {
        var work = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(work, "settings.json");
        File.WriteAllText(file, "{}");
        var folder = Path.Combine(work, "replays");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "1.replay"), "r");

        var preserved = new[] { new PreservePathInfo(file), new PreservePathInfo(folder) };
        foreach (var info in preserved)
            info.Preserve();

        Assert.False(File.Exists(file));
        Assert.False(Directory.Exists(folder));
        // After Preserve, TempPath holds the moved content.
        Assert.Equal("{}", File.ReadAllText(preserved[0].TempPath));
        Assert.True(File.Exists(Path.Combine(preserved[1].TempPath, "1.replay")));

        foreach (var info in preserved)
            info.Recover();

        Assert.Equal("{}", File.ReadAllText(file));
        Assert.Equal("r", File.ReadAllText(Path.Combine(folder, "1.replay")));
        // Recover removes both temporary paths.
        Assert.False(Path.Exists(preserved[0].TempPath) || Path.Exists(preserved[1].TempPath));
        Directory.Delete(work, true);
    }

    [Fact]
    public void Preserve_of_a_missing_path_does_nothing()
    {
        var missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid());
        var info = new PreservePathInfo(missing);

        info.Preserve();

        Assert.False(Path.Exists(info.TempPath));
        Assert.False(Path.Exists(missing));
    }
}
