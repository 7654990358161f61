using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Database;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Recorders;
using QuaraTix.Services.Configs.AudioSettings;
using QuaraTix.Services.Features.Watchers;
using QuaraTix.Services.GGWebSocket.Sockets.Client;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.HttpClients.RegisterServerCertificates;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.OperatingSystem;
using QuaraTix.Services.Os;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.ShutdownStack;
using QuaraTix.Services.SonarDevices;
using Shell.StandIns;
using WindowsAudio.StandIns;
using HttpClientNames = QuaraTix.Services.Constants.HttpClients;

namespace QuaraTix.Tests;

/// <summary>
/// The engine's services joined as its start joins them: the registrations made by hand, the
/// convention scan over the QuaraTix assemblies, and the Windows stand-ins, on a fresh data folder.
/// GG is the old GG stand-in (with the audio engine API stand-in registered with it) when one is
/// given. What the services send to the front end's websocket is kept in <see cref="Sent"/>.
/// </summary>
public sealed class EngineServices : IDisposable
{
    private static readonly object _environment = new();

    private readonly ICertificateValidationService _certificateValidation;
    private readonly ServiceProvider _services;
    private readonly ConcurrentQueue<string> _sent = new();

    public EngineServices(GGStandIns? gg = null, Action<IServiceCollection>? replace = null)
    {
        Directory.CreateDirectory(DataPath);
        var logger = new Logger(Serilog.Core.Logger.None);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["expectedVersion"] = "1.5.0" }).Build();
        ApplicationConfigurationService applicationConfiguration;
        lock (_environment)
        {
            Environment.SetEnvironmentVariable("APP_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("GG_SERVER_ADDRESS", gg?.Address ?? string.Empty);
            Environment.SetEnvironmentVariable("GG_WS_ENDPOINT", gg?.WebSocketEndpoint ?? "wss://localhost:9/");
            Environment.SetEnvironmentVariable("GG_CERT_TEXT", gg?.CertificatePem ?? string.Empty);
            Environment.SetEnvironmentVariable("GG_API_AUTH_TOKEN", gg?.Token ?? string.Empty);
            applicationConfiguration = new ApplicationConfigurationService(configuration);
            _ = applicationConfiguration.GGWebServerEndpoint;
        }

        var certificateValidation = new CertificateValidationService(new CertificateChainStatusValidator(logger), logger, applicationConfiguration);
        _certificateValidation = certificateValidation;
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddSingleton<IApplicationConfigurationService>(applicationConfiguration)
            .AddSingleton<ILogger>(logger)
            .AddSingleton<ICertificateValidationService>(certificateValidation)
            .AddSingleton<IShutdownStackService>(new ShutdownStackService(logger, () => { }, TimeSpan.FromSeconds(5)))
            .AddSingleton(TimeProvider.System)
            .AddSingleton<IDbContextFactory>(provider => new DbContextFactory(Path.Combine(applicationConfiguration.DatabasePath, "database.db"), provider, logger))
            .AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>()
            .AddSingleton<IAudioSampleProvider>(provider => new AudioSampleProvider(provider.GetRequiredService<IFileSystem>(), applicationConfiguration.AudioSamplePath))
            .AddSingletonFromActivator<ISonarDeviceUsageMonitoringService, SonarDeviceUsageMonitoringService>(SonarDeviceUsageMonitoringService.DefaultMinSessionDuration)
            .AddSingleton<IMicRecorder>(provider => provider.CreateInstance<MicRecorder>())
            .AddSingleton<IFeatureWatcherCompound>(provider => new FeatureWatcherCompound(provider, logger))
            .AddSingleton<IWebSocketClient>(new WebSocketClient(new Uri(applicationConfiguration.GGWebSocketEndpoint), logger, certificateValidation.IsValidServerCertificate));
        Directory.CreateDirectory(applicationConfiguration.DatabasePath);
        services.AddHttpClient(HttpClientNames.SonarHttpClientName)
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { ServerCertificateCustomValidationCallback = certificateValidation.IsValidServerCertificate });
        foreach (var id in new[] { RedirectionId.Game, RedirectionId.Media, RedirectionId.Aux })
        {
            services.AddSingleton<IRedirection>(provider => new ApoRedirection(id, provider.GetRequiredService<IAudioRepository>()));
        }
        foreach (var (id, applyEffect) in new[] { (RedirectionId.Chat, true), (RedirectionId.Mic, true), (RedirectionId.MicPlayer, true), (RedirectionId.MicCopy, false) })
        {
            services.AddSingleton<IRedirection>(provider => new LibraryRedirection(id, applyEffect, provider.GetRequiredService<IAudioStreamProcessingInteropService>()));
        }
        foreach (var vad in new[] { VirtualAudioDevice.Game, VirtualAudioDevice.ChatRender, VirtualAudioDevice.Media, VirtualAudioDevice.Aux })
        {
            services.AddSingleton<IVadConfigSettings>(provider => provider.CreateInstance<RenderConfigSettings>(vad));
        }
        services.AddSingleton<IVadConfigSettings>(provider => provider.CreateInstance<CaptureConfigSettings>(VirtualAudioDevice.ChatCapture));

        services.AddSonarByConventions([
            typeof(IAudioSampleProvider).Assembly, typeof(IAudioDevicesInteropService).Assembly, typeof(IAudioRepository).Assembly,
            typeof(IQuaraTixDbContext).Assembly, typeof(ILogger).Assembly, typeof(VirtualAudioDevice).Assembly]);

        // Off Windows the start puts the stand-ins in the place of the Windows implementations.
        services.AddSingleton<IAudioDevicesInteropService, AudioDevicesStandIn>()
            .AddSingleton<IAudioSettingsInteropService, AudioSettingsStandIn>()
            .AddSingleton<IAudioStreamProcessingInteropService, AudioStreamProcessingStandIn>()
            .AddSingleton<IAudioDeviceRoutingInteropService, AudioDeviceRoutingStandIn>()
            .AddSingleton<IPowrProfService, PowrProfStandIn>()
            .AddSingleton<IMMDeviceEnumerator>(provider => new MMDeviceEnumeratorStandIn(provider.GetRequiredService<IAudioDevicesInteropService>()))
            .AddSingleton<IOperatingSystem, OperatingSystemStandIn>();
        replace?.Invoke(services);
        _services = services.BuildServiceProvider();
        Get<IWebSocketConnectionManager>().AddConnection(Guid.NewGuid(), new FrontEnd(_sent));
        if (gg != null)
        {
            // The start's first steps: the named HTTP clients, then the engine's once GG lists it.
            var clients = Get<IRegisterHttpClientsService>();
            clients.RegisterHttpClients();
            clients.RegisterEngineClient();
            WaitUntil(() => Get<IHttpClientRepository>().DoesClientExist(HttpClientNames.EngineClient));
        }
    }

    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "quaratix-" + Guid.NewGuid(), "data");

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// The front end's messages so far, as JSON.
    /// </summary>
    public IReadOnlyList<JsonNode> Sent => _sent.Select(m => JsonNode.Parse(m)!).ToList();

    /// <summary>
    /// The data of the messages named <paramref name="eventName"/> sent to the front end so far.
    /// </summary>
    public List<JsonNode?> SentData(string eventName) => Sent.Where(m => (string?)m["event"] == eventName).Select(m => m["data"]).ToList();

    public static void WaitUntil(Func<bool> condition, int seconds = 20)
    {
        Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds)), "timed out");
    }

    public void Dispose()
    {
        _services.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Path.GetDirectoryName(DataPath)!, recursive: true);
    }

    private sealed class FrontEnd(ConcurrentQueue<string> sent) : IWebSocketConnection
    {
        public void SendText(byte[] buffer, bool endOfMessage) => sent.Enqueue(Encoding.UTF8.GetString(buffer));
    }
}

/// <summary>
/// The old GG stand-in, with the audio engine API stand-in registered with it as the "engine"
/// sub-app, each run as its own process; their output lines are kept. The engine reports a wireless
/// headset on the audio stand-in's speakers and a microphone that needs a firmware update.
/// </summary>
public sealed class GGStandIns : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quaratix-gg-").FullName;
    private readonly List<Process> _processes = [];
    private readonly ConcurrentQueue<string> _lines = new();

    public GGStandIns()
    {
        var info = Path.Combine(_folder, "info.json");
        Start("OldGG", "--port", "0", "--info", info);
        EngineServices.WaitUntil(() => File.Exists(info), 30);
        var json = JsonNode.Parse(File.ReadAllText(info))!;
        Address = "https://" + (string)json["address"]!;
        WebSocketEndpoint = (string)json["wsEndpoint"]!;
        CertificatePem = (string)json["certPem"]!;
        Token = (string)json["token"]!;
        var devices = Path.Combine(_folder, "devices.json");
        File.WriteAllText(devices, $$"""
            {"devices": [
              {"id": 1, "name": "wireless_headset", "fullName": "Wireless Headset", "isWireless": true, "isConnected": true,
               "mmDevices": ["{{Speakers}}"], "supportedFeatures": ["software_chatmix_finite", "headphone_out", "line_out"],
               "supportedSubAppFeatures": [{"subAppName": "sonar", "subAppMode": "classic", "features": ["HeadphoneOut", "LineOut"]},
                                           {"subAppName": "sonar", "subAppMode": "stream", "features": ["HeadphoneOut", "LineOut", "Bindable"]}]},
              {"id": 2, "name": "usb_mic", "fullName": "USB Microphone", "mmDevices": ["{{Microphone}}"], "supportedFeatures": ["sonar_fw_update_required"]}
            ]}
            """);
        Start("EngineApi", "--gg-info", info, "--devices", devices);
        // Registered first, then ready: the engine reaches it once GG lists it as ready.
        EngineServices.WaitUntil(() => (bool?)JsonNode.Parse(Http().GetStringAsync(Address + "/subApps").Result)!["subApps"]!["engine"]?["isReady"] == true, 30);
    }

    public const string Speakers = "{0.0.0.00000000}.{speakers}";
    public const string Microphone = "{0.0.1.00000000}.{microphone}";

    public string Address { get; }
    public string WebSocketEndpoint { get; }
    public string CertificatePem { get; }
    public string Token { get; }

    public IReadOnlyList<string> Lines => _lines.ToList();

    /// <summary>
    /// Waits for an output line containing each of <paramref name="texts"/> and returns it.
    /// </summary>
    public string WaitForLine(params string[] texts)
    {
        string? line = null;
        EngineServices.WaitUntil(() => (line = _lines.FirstOrDefault(l => texts.All(l.Contains))) != null, 30);
        return line!;
    }

    /// <summary>
    /// Has old GG push one of GG's events to its websocket clients.
    /// </summary>
    public void Push(string eventName, JsonNode data)
    {
        using var client = Http();
        client.PostAsJsonAsync(Address + "/events", new JsonObject { ["event"] = eventName, ["data"] = data }).Result.EnsureSuccessStatusCode();
    }

    private static HttpClient Http() => new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });

    private void Start(string name, params string[] arguments)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // Built beside this test project by its project references.
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        var root = output;
        while (!File.Exists(Path.Combine(root.FullName, "QuaraTix.slnx")))
        {
            root = root.Parent!;
        }
        start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", name, "bin", output.Parent!.Name, output.Name, name + ".dll"));
        arguments.ToList().ForEach(start.ArgumentList.Add);
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) _lines.Enqueue(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) _lines.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);
    }

    public void Dispose()
    {
        foreach (var process in _processes)
        {
            process.Kill(entireProcessTree: true);
            process.WaitForExit();
            process.Dispose();
        }
        Directory.Delete(_folder, recursive: true);
    }
}
