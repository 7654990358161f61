using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace QuaraTix.Tests;

// The engine's mutex is one per machine, so the tests that start it run one after another.
[CollectionDefinition(EngineHost.Collection, DisableParallelization = true)]
public class EngineCollection;

/// <summary>
/// The engine started as the README starts it, each program a process from its own build folder:
/// old GG's stand-in, the audio engine API's stand-in registered with it (reporting no device, so
/// that the chat mix is the engine's own), then the engine with the environment that old GG's info file gives.
/// </summary>
public sealed class EngineHost : IDisposable
{
    public const string Collection = "engine";

    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("quaratix-engine-");
    private GGStandIns _gg;

    public EngineHost()
    {
        try
        {
            StartAll();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    private void StartAll()
    {
        _gg = new GGStandIns("""{"devices": []}""");
        Directory.CreateDirectory(Path.Combine(_folder.FullName, "data", "db"));
        Directory.CreateDirectory(Path.Combine(_folder.FullName, "install"));
        var environment = new Dictionary<string, string>(_gg.Environment)
        {
            ["APP_DATA_PATH"] = Path.Combine(_folder.FullName, "data"),
            ["APP_INSTALL_PATH"] = Path.Combine(_folder.FullName, "install"),
        };
        (Engine, Output) = RunEngine(_folder.FullName, environment);
        var port = Regex.Match(Output.WaitFor("Web App Listening on"), @"on (\d+)").Groups[1].Value;
        Output.WaitFor("Sonar start complete");
        Api = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
    }

    public HttpClient Api { get; private set; }

    public ProcessOutput Output { get; private set; }

    public Process Engine { get; private set; }

    /// <summary>
    /// Starts the engine alone in a folder, logging at debug level, with its VLC module stand-ins.
    /// </summary>
    public static (Process, ProcessOutput) RunEngine(string folder, Dictionary<string, string> environment)
    {
        environment["VLC_PLUGIN_PATH"] = Path.Combine(BuiltProgram.Folder("021_QuaraTixExecutable"), "vlc-plugins");
        environment["IS_DEBUG_LOGGING_ENABLED"] = "true";
        var output = new ProcessOutput();
        return (BuiltProgram.Start("021_QuaraTixExecutable", "QuaraTix.Executable", output, folder, environment), output);
    }

    /// <summary>
    /// Pushes one of GG's events to the engine through old GG's websocket.
    /// </summary>
    public void SendGGEvent(string name) => _gg.Push(name, new JsonObject());

    public async Task<(HttpStatusCode Status, string Body)> Call(string method, string path, string json = null)
    {
        using var request = new HttpRequestMessage(new HttpMethod(method), path);
        if (json != null)
        {
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }

        using var response = await Api.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Calls a route that must succeed and gives its JSON answer (null when empty).
    /// </summary>
    public async Task<JsonNode> Ok(string method, string path, string json = null)
    {
        var (status, body) = await Call(method, path, json);
        Assert.True((int)status < 300, $"{method} {path}: {(int)status} {body}");
        return body.Length == 0 ? null : JsonNode.Parse(body);
    }

    public void Dispose()
    {
        // Old GG's stop ends with GG's shutdown event, on which the engine shuts down.
        try
        {
            using var gg = _gg?.Client();
            gg?.PostAsync("/shutdown", null).Wait(5000);
            Engine?.WaitForExit(20000);
        }
        catch (Exception)
        {
            // Killed below.
        }

        if (Engine != null)
        {
            BuiltProgram.Stop([Engine]);
        }
        _gg?.Dispose();
        Api?.Dispose();
        try { _folder.Delete(true); } catch (IOException) { }
    }
}
