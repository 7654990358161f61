using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;

namespace GG.Tests;

/// <summary>
/// GG started as the README starts it: the built program in development mode on fresh install and
/// data folders, with the old GG stand-in as its old GG, a script as the performance coach, device
/// support over a device list and module list made here, and free loopback ports. GG's
/// single-instance mutex is machine-wide, so the tests that start it share one collection.
/// </summary>
public sealed class GGProcess : IDisposable
{
    private static readonly string s_root = FindRoot(AppContext.BaseDirectory);
    private static readonly string s_configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    private static int s_lastPort = int.Parse(File.ReadAllText("/proc/sys/net/ipv4/ip_local_port_range").Split('\t', ' ')[0]) - Random.Shared.Next(1000, 10000);

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "gg-start-" + Guid.NewGuid());
    private readonly Process _process;

    public readonly int Port = FreePort(), ExternalPort = FreePort();
    public readonly HttpClient Http = new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });

    public GGProcess()
    {
        var install = Directory.CreateDirectory(Path.Combine(_folder, "install", "apps", "performanceCoach")).Parent!.Parent!.FullName;
        File.WriteAllText(Path.Combine(install, "version.json"), """{"version": "1.0.0"}""");
        Script(Path.Combine(install, "SteelSeriesGGClient.exe"), $"exec dotnet '{Built("stubs/OldGG", "OldGG.dll")}' \"$@\"");
        Script(Path.Combine(install, "apps", "performanceCoach", "performanceCoach"), "exec sleep 120");
        File.WriteAllText(Path.Combine(install, "device-modules.json"),
            """{"modules": [{"id": "testModule", "version": "1.0.0", "supportedDeviceInterfaces": [{"vid": 4152, "pid": 4660, "usage": 1, "usagePage": 65472}]}]}""");
        File.WriteAllText(Path.Combine(_folder, "devices.json"),
            """[{"Vid": 4152, "Pid": 4660, "Usage": 1, "UsagePage": 65472, "InterfaceNumber": 0, "ProductName": "Test mouse"}]""");

        _process = Run("-enableGGEZDeviceSupport");
        Http.BaseAddress = new Uri($"https://127.0.0.1:{Port}");
        var deadline = DateTime.UtcNow.AddSeconds(60);
        // Unknown routes are answered by old GG once it has registered.
        while (!Answers("/locale"))
        {
            Assert.True(DateTime.UtcNow < deadline && !_process.HasExited, "GG did not start:\n" + Log());
            Thread.Sleep(200);
        }
    }

    public string DataPath => Path.Combine(_folder, "data");

    /// <summary>Starts GG.Executable on this run's folders with the given further arguments.</summary>
    public Process Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in (string[])[Built("013_Executable", "GG.Executable.dll"), "-dev", "-dataPath", DataPath, "-installPath", Path.Combine(_folder, "install"), "-enableDebugLog", .. args])
        {
            start.ArgumentList.Add(arg);
        }
        start.Environment["GGEZ_ENCRYPTED_WEB_SERVER_PORT"] = Port.ToString();
        start.Environment["GGEZ_EXTERNAL_WEB_SERVER_PORT"] = ExternalPort.ToString();
        start.Environment["DEVICEIO_DEVICES_FILE"] = Path.Combine(_folder, "devices.json");
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public string Log()
    {
        var path = Path.Combine(DataPath, "Logs", "gg-debuglog.txt");
        if (!File.Exists(path)) return string.Empty;
        using var reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        return reader.ReadToEnd();
    }

    public async Task<ClientWebSocket> Connect(string url)
    {
        var socket = new ClientWebSocket();
        socket.Options.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        await socket.ConnectAsync(new Uri(url), default);
        return socket;
    }

    public static async Task<JsonNode> Receive(WebSocket socket)
    {
        var buffer = new byte[8192];
        var result = await socket.ReceiveAsync(buffer, default).WaitAsync(TimeSpan.FromSeconds(20));
        return JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count))!;
    }

    [DllImport("libc", EntryPoint = "kill")]
    private static extern int Kill(int pid, int signal);

    /// <summary>Sends SIGTERM, as the system does at shutdown (Ctrl+C takes the same path), and waits for GG to end.</summary>
    public int Stop()
    {
        Kill(_process.Id, 15);
        Assert.True(_process.WaitForExit(60_000), "GG did not stop");
        return _process.ExitCode;
    }

    public void Dispose()
    {
        if (!_process.HasExited && (Kill(_process.Id, 15) != 0 || !_process.WaitForExit(60_000)))
        {
            _process.Kill(entireProcessTree: true);
        }
        Http.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    private bool Answers(string path)
    {
        try
        {
            return Http.GetAsync(path).Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    private static void Script(string path, string body)
    {
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    private static string Built(string project, string file) => Path.Combine(s_root, project, "bin", s_configuration, "net10.0", file);

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "QuaraTix.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);

    /// <summary>
    /// The next free port below the system's ephemeral range: GG binds it only once it has started,
    /// and by then a port that the system hands out could be taken by a server that the other test
    /// project starts.
    /// </summary>
    private static int FreePort()
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, Interlocked.Increment(ref s_lastPort));
            try
            {
                listener.Start();
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (SocketException)
            {
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
