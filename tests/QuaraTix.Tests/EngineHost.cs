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
/// old GG's stand-in, the audio engine API's stand-in registered with it, then the engine with the
/// environment that old GG's info file gives.
/// </summary>
public sealed class EngineHost : IDisposable
{
    public const string Collection = "engine";

    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("quaratix-engine-");
    private readonly List<Process> _processes = [];
    private HttpClient _oldGG;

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
        var info = Path.Combine(_folder.FullName, "oldgg.json");
        Start("stubs/OldGG", "OldGG", "--info", info).WaitFor("OldGG listening");
        var gg = JsonNode.Parse(File.ReadAllText(info))!;
        _oldGG = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
        {
            BaseAddress = new Uri($"https://{gg["address"]}")
        };
        Start("stubs/EngineApi", "EngineApi", "--gg-info", info).WaitFor("registered with old GG");

        Directory.CreateDirectory(Path.Combine(_folder.FullName, "data", "db"));
        Directory.CreateDirectory(Path.Combine(_folder.FullName, "install"));
        Process engine;
        (engine, Output) = RunEngine(_folder.FullName, new()
        {
            ["GG_SERVER_ADDRESS"] = $"https://{gg["address"]}",
            ["GG_WS_ENDPOINT"] = (string)gg["wsEndpoint"],
            ["GG_CERT_TEXT"] = (string)gg["certPem"],
            ["GG_API_AUTH_TOKEN"] = (string)gg["token"],
            ["APP_DATA_PATH"] = Path.Combine(_folder.FullName, "data"),
            ["APP_INSTALL_PATH"] = Path.Combine(_folder.FullName, "install"),
        });
        _processes.Add(Engine = engine);
        var port = Regex.Match(Output.WaitFor("Web App Listening on"), @"on (\d+)").Groups[1].Value;
        Output.WaitFor("Sonar start complete");
        Api = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
    }

    public HttpClient Api { get; private set; }

    public Lines Output { get; private set; }

    public Process Engine { get; private set; }

    /// <summary>
    /// Starts the engine alone in a folder, logging at debug level, with its VLC module stand-ins.
    /// </summary>
    public static (Process, Lines) RunEngine(string folder, Dictionary<string, string> environment)
    {
        environment["VLC_PLUGIN_PATH"] = Path.Combine(BuildFolder("021_QuaraTixExecutable"), "vlc-plugins");
        environment["IS_DEBUG_LOGGING_ENABLED"] = "true";
        return Run(folder, "021_QuaraTixExecutable", "QuaraTix.Executable", environment);
    }

    /// <summary>
    /// Pushes one of GG's events to the engine through old GG's websocket.
    /// </summary>
    public void SendGGEvent(string name)
    {
        _oldGG.PostAsync("/events", new StringContent(new JsonObject { ["event"] = name, ["data"] = new JsonObject() }.ToJsonString(), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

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
            _oldGG?.PostAsync("/shutdown", null).Wait(5000);
            Engine?.WaitForExit(20000);
        }
        catch (Exception)
        {
            // Killed below.
        }

        foreach (var process in _processes)
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
        }

        _oldGG?.Dispose();
        Api?.Dispose();
        try { _folder.Delete(true); } catch (IOException) { }
    }

    private Lines Start(string project, string program, params string[] arguments)
    {
        var (process, lines) = Run(_folder.FullName, project, program, [], arguments);
        _processes.Add(process);
        return lines;
    }

    private static (Process, Lines) Run(string folder, string project, string program, Dictionary<string, string> environment, params string[] arguments)
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.ArgumentList.Add(Path.Combine(BuildFolder(project), program + ".dll"));
        arguments.ToList().ForEach(info.ArgumentList.Add);
        foreach (var (name, value) in environment)
        {
            info.Environment[name] = value;
        }

        var lines = new Lines();
        var process = new Process { StartInfo = info };
        process.OutputDataReceived += (_, e) => lines.Add(e.Data);
        process.ErrorDataReceived += (_, e) => lines.Add(e.Data);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return (process, lines);
    }

    /// <summary>
    /// A program's build folder, in the configuration these tests were built in.
    /// </summary>
    private static string BuildFolder(string project)
    {
        var tests = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var root = tests.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        return Path.Combine(root, project, "bin", tests.Parent.Name, tests.Name);
    }

    /// <summary>
    /// What a program writes, a line at a time.
    /// </summary>
    public sealed class Lines
    {
        private readonly List<string> _lines = [];

        public void Add(string line)
        {
            lock (_lines)
            {
                if (line != null)
                {
                    _lines.Add(line);
                }
                Monitor.PulseAll(_lines);
            }
        }

        public List<string> All
        {
            get { lock (_lines) return [.. _lines]; }
        }

        public string WaitFor(string text)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            lock (_lines)
            {
                while (true)
                {
                    if (_lines.FirstOrDefault(l => l.Contains(text)) is { } line)
                    {
                        return line;
                    }
                    Assert.True(DateTime.UtcNow < until, $"No '{text}' in:\n{string.Join('\n', _lines)}");
                    Monitor.Wait(_lines, 500);
                }
            }
        }
    }
}
