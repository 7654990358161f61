using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using AutoMapper;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Database;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.Interfaces.WindowsAPI;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Recorders;
using QuaraTix.Services.Configs.AudioSettings;
using QuaraTix.Services.Features.Watchers;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.GGWebSocket.Sockets.Client;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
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
using ErrorEventArgs = QuaraTix.Services.GGWebSocket.Sockets.Models.ErrorEventArgs;
using HttpClientNames = QuaraTix.Services.Constants.HttpClients;

namespace QuaraTix.Tests;

/// <summary>
/// The engine's services joined as its start joins them: the registrations made by hand, the
/// convention scan over the QuaraTix assemblies, and the Windows stand-ins, on a fresh data folder.
/// GG is the old GG stand-in (with the audio engine API stand-in registered with it) when one is
/// given; GG's websocket client is a <see cref="GGSocketDouble"/> when the test asks for one,
/// connected at once. What the services send to the front end's websocket is kept in <see cref="Sent"/>.
/// </summary>
public sealed class EngineServices : IDisposable
{
    private static readonly object _environment = new();

    // What the start reads when no GG is there.
    private static readonly Dictionary<string, string> NoGG = new()
    {
        ["GG_SERVER_ADDRESS"] = "", ["GG_WS_ENDPOINT"] = "wss://localhost:9/", ["GG_CERT_TEXT"] = "", ["GG_API_AUTH_TOKEN"] = "",
    };

    private readonly ServiceProvider _services;
    private readonly ConcurrentQueue<string> _sent = new();

    public EngineServices(GGStandIns? gg = null, Action<IServiceCollection>? replace = null, bool ggSocketDouble = false)
    {
        var ggSocket = GGSocket = ggSocketDouble ? new GGSocketDouble() : null;
        Directory.CreateDirectory(DataPath);
        var logger = new Logger(Serilog.Core.Logger.None);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["expectedVersion"] = "1.5.0" }).Build();
        ApplicationConfigurationService applicationConfiguration;
        lock (_environment)
        {
            Environment.SetEnvironmentVariable("APP_DATA_PATH", DataPath);
            foreach (var (name, value) in gg?.Environment ?? NoGG)
            {
                Environment.SetEnvironmentVariable(name, value);
            }
            applicationConfiguration = new ApplicationConfigurationService(configuration);
            _ = applicationConfiguration.GGWebServerEndpoint;
        }

        var certificateValidation = new CertificateValidationService(new CertificateChainStatusValidator(logger), logger, applicationConfiguration);
        // Of 004's mapper set-up only the application maps have their types still in the build.
        var mapper = new MapperConfiguration(map =>
        {
            map.CreateMap<Application, Database.Entities.Application>().ForMember(a => a.Configs, option => option.Ignore());
            map.CreateMap<Database.Entities.Application, Application>();
        }).CreateMapper();
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddSingleton<IApplicationConfigurationService>(applicationConfiguration)
            .AddSingleton<ILogger>(logger)
            .AddSingleton<IShutdownStackService>(new ShutdownStackService(logger, () => { }, TimeSpan.FromSeconds(5)))
            .AddSingleton<ICertificateValidationService>(certificateValidation)
            .AddSingleton(TimeProvider.System)
            .AddSingleton(mapper)
            .AddSingleton<IDbContextFactory>(provider => new DbContextFactory(Path.Combine(applicationConfiguration.DatabasePath, "database.db"), provider, logger))
            .AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>()
            .AddSingleton<IAudioSampleProvider>(provider => new AudioSampleProvider(provider.GetRequiredService<IFileSystem>(), applicationConfiguration.AudioSamplePath));
        Directory.CreateDirectory(applicationConfiguration.DatabasePath);
        services.AddHttpClient(HttpClientNames.SonarHttpClientName)
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { ServerCertificateCustomValidationCallback = certificateValidation.IsValidServerCertificate });

        // Off Windows the start puts the stand-ins in the place of the Windows implementations.
        services.AddSingleton<IAudioDevicesInteropService, AudioDevicesStandIn>()
            .AddSingleton<IAudioSettingsInteropService, AudioSettingsStandIn>()
            .AddSingleton<IAudioStreamProcessingInteropService, AudioStreamProcessingStandIn>()
            .AddSingleton<IAudioDeviceRoutingInteropService, AudioDeviceRoutingStandIn>()
            .AddSingleton<IPowrProfService, PowrProfStandIn>()
            .AddSingleton<IMMDeviceEnumerator, MMDeviceEnumeratorStandIn>()
            .AddSingleton<INtDllProxy, NtDllStandIn>()
            .AddSingleton<IOperatingSystem, OperatingSystemStandIn>();
        services.AddSonarByConventions([
            typeof(IAudioSampleProvider).Assembly, typeof(IAudioDevicesInteropService).Assembly, typeof(IAudioRepository).Assembly,
            typeof(IQuaraTixDbContext).Assembly, typeof(ILogger).Assembly, typeof(VirtualAudioDevice).Assembly]);

        foreach (var id in new[] { RedirectionId.Game, RedirectionId.Media, RedirectionId.Aux })
        {
            services.AddSingleton<IRedirection>(provider => new ApoRedirection(id, provider.GetRequiredService<IAudioRepository>()));
        }
        foreach (var (id, applyEffect) in new[] { (RedirectionId.Chat, true), (RedirectionId.Mic, true), (RedirectionId.MicPlayer, true), (RedirectionId.MicCopy, false) })
        {
            services.AddSingleton<IRedirection>(provider => new LibraryRedirection(id, applyEffect, provider.GetRequiredService<IAudioStreamProcessingInteropService>()));
        }
        services.AddSingleton(provider => ggSocket ?? (IWebSocketClient)new WebSocketClient(new Uri(applicationConfiguration.GGWebSocketEndpoint), logger, certificateValidation.IsValidServerCertificate))
            .AddSingletonFromActivator<ISonarDeviceUsageMonitoringService, SonarDeviceUsageMonitoringService>(SonarDeviceUsageMonitoringService.DefaultMinSessionDuration);
        // The two chat devices take capture configs, the others render configs.
        foreach (var vad in new[] { VirtualAudioDevice.Game, VirtualAudioDevice.Media, VirtualAudioDevice.Aux })
        {
            services.AddSingleton<IVadConfigSettings>(provider => provider.CreateInstance<RenderConfigSettings>(vad));
        }
        foreach (var vad in new[] { VirtualAudioDevice.ChatRender, VirtualAudioDevice.ChatCapture })
        {
            services.AddSingleton<IVadConfigSettings>(provider => provider.CreateInstance<CaptureConfigSettings>(vad));
        }
        services.AddSingleton<IFeatureWatcherCompound>(provider => provider.CreateInstance<FeatureWatcherCompound>())
            .AddSingleton<IMicRecorder>(provider => provider.CreateInstance<MicRecorder>());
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
        if (ggSocket != null)
        {
            Get<IGGWebSocketService>().Connect();
        }
    }

    /// <summary>
    /// GG's websocket client, when the test asked for the double.
    /// </summary>
    public GGSocketDouble? GGSocket { get; }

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
/// Stands for the GG websocket client: opens at once, records what the engine sends, and lets a
/// test push GG's events, which reach their handlers before Push returns.
/// </summary>
public sealed class GGSocketDouble : IWebSocketClient
{
    private readonly List<JObject> _sent = [];

    public event EventHandler? OnOpen;
    public event EventHandler<CloseEventArgs>? OnClose;
    public event EventHandler<ErrorEventArgs>? OnError { add { } remove { } }
    public event EventHandler<MessageEventArgs>? OnMessage;

    public void Connect() => OnOpen?.Invoke(this, EventArgs.Empty);

    public void Close() => OnClose?.Invoke(this, new CloseEventArgs(1000));

    public void Send(byte[] data, Action<bool>? onCompleted = null)
    {
        lock (_sent) _sent.Add(JObject.Parse(Encoding.UTF8.GetString(data)));
        onCompleted?.Invoke(true);
    }

    public void Push(string name, object? data) =>
        OnMessage?.Invoke(this, new MessageEventArgs(JsonConvert.SerializeObject(new { @event = name, data })));

    /// <summary>
    /// Waits for the engine's queue to send an event of that name and returns its data.
    /// </summary>
    public JToken? WaitFor(string name)
    {
        JObject? found = null;
        Assert.True(SpinWait.SpinUntil(() => { lock (_sent) return (found = _sent.LastOrDefault(e => (string?)e["event"] == name)) != null; }, TimeSpan.FromSeconds(5)), $"{name} was not sent");
        return found!["data"];
    }
}

/// <summary>
/// The old GG stand-in, with the audio engine API stand-in registered with it as the "engine"
/// sub-app, each run as its own process; their output lines are kept together. As a test fixture, the
/// engine reports a wireless headset on the audio stand-in's speakers and a microphone that needs a
/// firmware update.
/// </summary>
public sealed class GGStandIns : IDisposable
{
    public const string Speakers = "{0.0.0.00000000}.{speakers}";
    public const string Microphone = "{0.0.1.00000000}.{microphone}";
    public const string Headset = "wireless_headset";

    private const string HeadsetDevices = $$"""
        {"devices": [
          {"id": 1, "name": "{{Headset}}", "fullName": "Wireless Headset", "isWireless": true, "isConnected": true,
           "mmDevices": ["{{Speakers}}"], "supportedFeatures": ["software_chatmix_finite", "headphone_out", "line_out"],
           "supportedSubAppFeatures": [{"subAppName": "sonar", "subAppMode": "classic", "features": ["HeadphoneOut", "LineOut"]},
                                       {"subAppName": "sonar", "subAppMode": "stream", "features": ["HeadphoneOut", "LineOut", "Bindable"]}]},
          {"id": 2, "name": "usb_mic", "fullName": "USB Microphone", "mmDevices": ["{{Microphone}}"], "supportedFeatures": ["sonar_fw_update_required"]}
        ]}
        """;

    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("quaratix-gg-");
    private readonly List<Process> _processes = [];

    public GGStandIns() : this(HeadsetDevices)
    {
    }

    internal GGStandIns(string devices)
    {
        try
        {
            var info = Path.Combine(_folder.FullName, "info.json");
            Start("OldGG", "--info", info);
            EngineServices.WaitUntil(() => File.Exists(info), 30);
            var json = JsonNode.Parse(File.ReadAllText(info))!;
            Address = "https://" + (string)json["address"]!;
            Token = (string)json["token"]!;
            Environment = new()
            {
                ["GG_SERVER_ADDRESS"] = Address, ["GG_WS_ENDPOINT"] = (string)json["wsEndpoint"]!,
                ["GG_CERT_TEXT"] = (string)json["certPem"]!, ["GG_API_AUTH_TOKEN"] = Token,
            };
            var devicesFile = Path.Combine(_folder.FullName, "devices.json");
            File.WriteAllText(devicesFile, devices);
            Start("EngineApi", "--gg-info", info, "--devices", devicesFile);
            // Registered first, then ready: the engine reaches it once GG lists it as ready.
            using var gg = Client();
            EngineServices.WaitUntil(() => (bool?)JsonNode.Parse(gg.GetStringAsync("/subApps").Result)!["subApps"]!["engine"]?["isReady"] == true, 30);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public string Address { get; }

    public string Token { get; }

    /// <summary>
    /// The environment through which the engine's start finds this GG.
    /// </summary>
    public Dictionary<string, string> Environment { get; }

    public ProcessOutput Output { get; } = new();

    /// <summary>
    /// Connects the engine's GG websocket and waits until old GG has taken its token, as old GG
    /// sends its events to authenticated clients only.
    /// </summary>
    public void Connect(EngineServices engine)
    {
        int Authenticated() => Output.All.Count(l => l.Contains("websocket client") && l.EndsWith(" authenticated"));
        var before = Authenticated();
        engine.Get<IGGWebSocketService>().Connect();
        EngineServices.WaitUntil(() => Authenticated() > before);
    }

    /// <summary>
    /// Has old GG push one of GG's events to its websocket clients.
    /// </summary>
    public void Push(string eventName, JsonNode data)
    {
        using var client = Client();
        client.PostAsJsonAsync("/events", new JsonObject { ["event"] = eventName, ["data"] = data }).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// A client of old GG's HTTP routes.
    /// </summary>
    public HttpClient Client() => new(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
    {
        BaseAddress = new Uri(Address),
    };

    private void Start(string name, params string[] arguments) =>
        _processes.Add(BuiltProgram.Start("stubs/" + name, name, Output, _folder.FullName, [], arguments));

    public void Dispose()
    {
        BuiltProgram.Stop(_processes);
        try { _folder.Delete(true); } catch (IOException) { }
    }
}

/// <summary>
/// A program of this repository run as a process from its own build folder, in the configuration
/// these tests were built in.
/// </summary>
public static class BuiltProgram
{
    public static Process Start(string project, string program, ProcessOutput output, string folder, Dictionary<string, string> environment, params string[] arguments)
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.ArgumentList.Add(Path.Combine(Folder(project), program + ".dll"));
        arguments.ToList().ForEach(info.ArgumentList.Add);
        foreach (var (name, value) in environment)
        {
            info.Environment[name] = value;
        }

        var process = new Process { StartInfo = info };
        process.OutputDataReceived += (_, e) => output.Add(e.Data);
        process.ErrorDataReceived += (_, e) => output.Add(e.Data);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public static string Folder(string project)
    {
        var tests = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var root = tests;
        while (!File.Exists(Path.Combine(root.FullName, "QuaraTix.slnx")))
        {
            root = root.Parent!;
        }
        return Path.Combine(root.FullName, project, "bin", tests.Parent!.Name, tests.Name);
    }

    /// <summary>
    /// Ends the processes still running.
    /// </summary>
    public static void Stop(IEnumerable<Process> processes)
    {
        foreach (var process in processes)
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}

/// <summary>
/// What programs write, a line at a time.
/// </summary>
public sealed class ProcessOutput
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

    /// <summary>
    /// Waits for a line containing each of <paramref name="texts"/> and returns it.
    /// </summary>
    public string WaitFor(params string[] texts)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        lock (_lines)
        {
            while (true)
            {
                if (_lines.FirstOrDefault(l => texts.All(l.Contains)) is { } line)
                {
                    return line;
                }
                Assert.True(DateTime.UtcNow < until, $"No '{string.Join("', '", texts)}' in:\n{string.Join('\n', _lines)}");
                Monitor.Wait(_lines, 500);
            }
        }
    }
}

/// <summary>
/// An HTTP server (HTTPS with a certificate) on a free loopback port, with the routes a test maps.
/// </summary>
internal sealed class LoopbackServer : IDisposable
{
    private readonly WebApplication _app;

    public LoopbackServer(Action<WebApplication> map, X509Certificate2? certificate = null)
    {
        var builder = WebApplication.CreateEmptyBuilder(new());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen =>
        {
            if (certificate != null) listen.UseHttps(certificate);
        }));
        builder.Services.AddRouting();
        _app = builder.Build();
        _app.UseWebSockets();
        map(_app);
        _app.StartAsync().GetAwaiter().GetResult();
        Address = new Uri(_app.Urls.First());
    }

    public Uri Address { get; }

    /// <summary>
    /// A self-signed server certificate for 127.0.0.1, issued by the given authority if any.
    /// </summary>
    public static X509Certificate2 Certificate(string name, X509Certificate2? issuer = null)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(issuer == null, false, 0, true));
        var (from, to) = issuer == null ? (DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)) : (issuer.NotBefore, issuer.NotAfter);
        using var made = issuer == null
            ? request.CreateSelfSigned(from, to)
            : request.Create(issuer, from, to, Guid.NewGuid().ToByteArray()).CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
    }

    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}

/// <summary>
/// A stand-in for one collaborator of a service under test: members named in the answers return them,
/// the others return their type's default.
/// </summary>
internal class Stub<T> : System.Reflection.DispatchProxy where T : class
{
    private Dictionary<string, Func<object?[], object?>> _answers = [];

    public static T With(params (string Member, Func<object?[], object?> Answer)[] answers)
    {
        var stub = Create<T, Stub<T>>();
        ((Stub<T>)(object)stub)._answers = answers.ToDictionary(a => a.Member, a => a.Answer);
        return stub;
    }

    protected override object? Invoke(System.Reflection.MethodInfo? method, object?[]? args) =>
        _answers.TryGetValue(method!.Name, out var answer) ? answer(args ?? [])
        : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
}
