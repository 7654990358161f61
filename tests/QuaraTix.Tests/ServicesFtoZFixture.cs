using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Database;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.Heartbeat;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.Features.Watchers;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.GGWebSocket.Sockets.Client;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.OperatingSystem;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.ShutdownStack;
using QuaraTix.Services.SonarDevices;
using Shell.StandIns;
using WindowsAudio.StandIns;
using HttpClientNames = QuaraTix.Services.Constants.HttpClients;
using ErrorEventArgs = QuaraTix.Services.GGWebSocket.Sockets.Models.ErrorEventArgs;

namespace QuaraTix.Tests;

/// <summary>
/// The engine's services joined as its start joins them (conventions scan, then the hand registrations
/// and the stand-ins), on a fresh database, with old GG's stand-in as GG's HTTP side and a double of
/// the GG websocket client through which a test pushes GG's events and reads what was sent.
/// </summary>
internal sealed class ServicesFtoZHost : IDisposable
{
    private readonly DirectoryInfo _directory = Directory.CreateTempSubdirectory("quaratix-services-");
    private readonly ServiceProvider _services;

    public ServicesFtoZHost(Action<IServiceCollection>? configure = null)
    {
        var logger = new Logger(Serilog.Core.Logger.None);
        var configuration = new TestConfiguration(_directory.FullName, $"https://{OldGGServer.Address}", OldGGServer.CertPem);
        var collection = new ServiceCollection();
        collection.AddHttpClient(HttpClientNames.SonarHttpClientName).ConfigurePrimaryHttpMessageHandler(provider => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = provider.GetRequiredService<ICertificateValidationService>().IsValidServerCertificate,
        });
        collection
            .AddSingleton<IDbContextFactory>(provider => new DbContextFactory(Path.Combine(_directory.FullName, "database.db"), provider, logger))
            .AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>()
            .AddSonarByConventions([typeof(IGGWebSocketService).Assembly, typeof(IAudioDevicesInteropService).Assembly, typeof(IAudioRepository).Assembly, typeof(IDateTimeInfo).Assembly])
            .AddSingleton<ILogger>(logger)
            .AddSingleton<IApplicationConfigurationService>(configuration)
            .AddSingleton<IShutdownStackService>(new ShutdownStackService(logger, () => { }, TimeSpan.Zero))
            .AddSingleton<IWebSocketClient>(GG)
            .AddSingleton<IAudioDevicesInteropService>(Devices)
            .AddSingleton<IAudioSettingsInteropService, AudioSettingsStandIn>()
            .AddSingleton<IAudioStreamProcessingInteropService>(Streams)
            .AddSingleton<IAudioDeviceRoutingInteropService, AudioDeviceRoutingStandIn>()
            .AddSingleton<IPowrProfService, PowrProfStandIn>()
            .AddSingleton<IMMDeviceEnumerator>(provider => new MMDeviceEnumeratorStandIn(Devices))
            .AddSingleton<IOperatingSystem, OperatingSystemStandIn>()
            .AddSingleton<IFeatureWatcherCompound>(provider => new FeatureWatcherCompound(provider, logger))
            .AddSingletonFromActivator<ISonarDeviceUsageMonitoringService, SonarDeviceUsageMonitoringService>(SonarDeviceUsageMonitoringService.DefaultMinSessionDuration);
        foreach (var id in Enum.GetValues<RedirectionId>())
        {
            collection.AddSingleton<IRedirection>(provider => new LibraryRedirection(id, true, Streams));
        }

        configure?.Invoke(collection);
        _services = collection.BuildServiceProvider();

        Get<IRegisterHttpClientsService>().RegisterHttpClients();
        Get<IWebSocketConnectionManager>().AddConnection(Guid.NewGuid(), UI);
        Get<IGGWebSocketService>().Connect();
    }

    public GGSocketDouble GG { get; } = new();

    public UISocket UI { get; } = new();

    public AudioDevicesStandIn Devices { get; } = new();

    public AudioStreamProcessingStandIn Streams { get; } = new();

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public void Dispose()
    {
        _services.Dispose();
        SqliteConnection.ClearAllPools();
        _directory.Delete(recursive: true);
    }

    /// <summary>
    /// Stands for the GG websocket client: opens at once, records what the engine sends, and lets a
    /// test push GG's events.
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
    /// A front-end client of the engine's own websocket: records the events broadcast to it.
    /// </summary>
    public sealed class UISocket : IWebSocketConnection
    {
        private readonly List<JObject> _received = [];

        public void SendText(byte[] buffer, bool endOfMessage)
        {
            lock (_received) _received.Add(JObject.Parse(Encoding.UTF8.GetString(buffer)));
        }

        public List<JToken?> Events(string name)
        {
            lock (_received) return _received.Where(e => (string?)e["event"] == name).Select(e => e["data"]).ToList();
        }
    }

    private sealed class TestConfiguration(string dataPath, string ggAddress, string ggCertificate) : IApplicationConfigurationService
    {
        public string InstallPath => dataPath;
        public string DataPath => dataPath;
        public string GGWebServerEndpoint => ggAddress;
        public string GGAPIAuthenticationToken => OldGGServer.Token;
        public string GGWebSocketEndpoint => string.Empty;
        public string GGCertificateText => ggCertificate;
        public string EncryptedWebServerAddress => string.Empty;
        public string EngineGuid => string.Empty;
        public string Version => "1.0.0";
        public Version ExpectedSonarVersion => new(1, 0);
        public string Environment => "development";
        public string DatabasePath => Path.Combine(dataPath, "db");
        public string DatabaseMigrationPath => Path.Combine(dataPath, "db-migrations");
        public string AudioSamplePath => Path.Combine(dataPath, "audio_samples");
        public string ConfigSharingEndpoint => "https://127.0.0.1:9/configs/";
        public string ConfigSharingCdnEndpoint => "https://127.0.0.1:9";
        public bool UseContentfulPreview => false;
        public bool IsTimeAnalysisEnabled => false;
        public bool IsDevelopmentFlagApiEnabled => false;
        public bool IsDebugLoggingEnabled => false;
    }
}

/// <summary>
/// Old GG's stand-in, started once in this process on a free port; Client reads what was posted to it.
/// </summary>
internal static class OldGGServer
{
    private static readonly Lazy<JsonNode> _info = new(Start);

    public static string Address => (string)_info.Value["address"]!;

    public static string CertPem => (string)_info.Value["certPem"]!;

    public static string Token => (string)_info.Value["token"]!;

    public static HttpClient Client => new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = (_, certificate, _, _) =>
            certificate != null && certificate.Equals(X509Certificate2.CreateFromPem(CertPem)),
    }) { BaseAddress = new Uri($"https://{Address}") };

    private static JsonNode Start()
    {
        var file = Path.Combine(Path.GetTempPath(), $"oldgg-{Guid.NewGuid()}.json");
        _ = Task.Run(() => OldGG.Program.Main(["--info", file]));
        Assert.True(SpinWait.SpinUntil(() => File.Exists(file), TimeSpan.FromSeconds(30)), "old GG did not start");
        var info = JsonNode.Parse(File.ReadAllText(file))!;
        File.Delete(file);
        return info;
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
/// The audio engine API's stand-in, started once in this process and registered with old GG as its
/// "engine" sub-app. It reports one headset whose endpoints are the speakers and microphone of the
/// audio devices stand-in.
/// </summary>
internal static class EngineApiServer
{
    public const string Headset = "arctis";

    private static readonly Lazy<bool> _started = new(Start);

    public static void EnsureStarted() => Assert.True(_started.Value);

    private static bool Start()
    {
        var directory = Directory.CreateTempSubdirectory("engine-api-").FullName;
        var devices = Path.Combine(directory, "devices.json");
        File.WriteAllText(devices, new JsonObject
        {
            ["devices"] = new JsonArray(new JsonObject
            {
                ["id"] = 7, ["name"] = Headset, ["fullName"] = "Arctis", ["imageUrl"] = "", ["isWireless"] = false, ["isConnected"] = true,
                ["mmDevices"] = new JsonArray("{0.0.0.00000000}.{speakers}", "{0.0.1.00000000}.{microphone}"),
                ["supportedFeatures"] = new JsonArray("headphone_out"),
                ["supportedSubAppFeatures"] = new JsonArray(
                    new JsonObject { ["subAppName"] = "sonar", ["subAppMode"] = "stream", ["features"] = new JsonArray("HeadphoneOut") }),
            }),
        }.ToJsonString());
        var ggInfo = Path.Combine(directory, "oldgg.json");
        File.WriteAllText(ggInfo, new JsonObject { ["address"] = OldGGServer.Address, ["certPem"] = OldGGServer.CertPem, ["token"] = OldGGServer.Token }.ToJsonString());

        _ = Task.Run(() => (Task)typeof(EngineApi.EngineState).Assembly.EntryPoint!.Invoke(null, [new[] { "--devices", devices, "--gg-info", ggInfo }])!);
        using var gg = OldGGServer.Client;
        return SpinWait.SpinUntil(() => (bool?)JsonNode.Parse(gg.GetStringAsync("/subApps").Result)!["subApps"]!["engine"]?["isReady"] == true, TimeSpan.FromSeconds(30));
    }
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
