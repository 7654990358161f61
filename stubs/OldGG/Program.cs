// Stand-in for the old GG program, an outside program of this product that GG starts as its "oldGG"
// sub-app and that the QuaraTix engine, GG's services (and GG's proxy of every unknown route) and
// AimTrainer.Launcher reach over HTTPS. It serves the routes those callers use (Routes.cs), keeps in
// memory what is posted to it, and carries GG's events to the engine on a websocket that asks each
// client for the authentication token (EventSocket.cs).
//
// Interface (others rely on it: keep it as it is):
//   --port N   or OLDGG_PORT    HTTPS port on 127.0.0.1; absent or 0: a free port
//   --token T  or OLDGG_TOKEN   the token the websocket accepts; absent: a random one
//   --info F   or OLDGG_INFO    once listening, writes to F the JSON
//                               { "address": "127.0.0.1:PORT", "certPem": "...", "wsEndpoint": "wss://127.0.0.1:PORT/ws", "token": "..." }
//   --eligible-devices N1,N2  or OLDGG_ELIGIBLE_DEVICES   the names of the devices that GET /v1/loadouts/eligibleDevices
//                               lists (as the audio engine names them); absent: none
//   Arguments win over the environment; unknown arguments are ignored (GG passes its leftovers on).
//   Once listening it prints the one line "OldGG listening on https://127.0.0.1:PORT". The certificate is
//   self-signed, made at start, for 127.0.0.1 and localhost. It exits cleanly on POST /shutdown, Ctrl+C or SIGTERM.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace OldGG;

public static class Program
{
    public const string WebSocketPath = "/ws";

    public static async Task Main(string[] args)
    {
        var port = int.TryParse(Option(args, "--port", "OLDGG_PORT"), out var requestedPort) ? requestedPort : 0;
        var token = Option(args, "--token", "OLDGG_TOKEN") ?? Guid.NewGuid().ToString();
        var infoFile = Option(args, "--info", "OLDGG_INFO");
        var eligibleDevices = (Option(args, "--eligible-devices", "OLDGG_ELIGIBLE_DEVICES") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        using var certificate = CreateCertificate();

        // GG's leftover arguments are not handed to the host, so none of them is read as a setting.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace).SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));

        var app = builder.Build();
        var events = new EventSocket(token);
        app.UseWebSockets();
        app.Map(WebSocketPath, events.Accept);
        new Routes(events, eligibleDevices).Map(app);

        await app.StartAsync();

        var address = $"{IPAddress.Loopback}:{new Uri(app.Urls.First()).Port}";
        if (infoFile != null)
        {
            var info = new JsonObject
            {
                ["address"] = address,
                ["certPem"] = certificate.ExportCertificatePem(),
                ["wsEndpoint"] = $"wss://{address}{WebSocketPath}",
                ["token"] = token
            };
            // Written aside and moved, so that a reader never sees half a file.
            File.WriteAllText(infoFile + ".tmp", info.ToJsonString(Routes.JsonOptions));
            File.Move(infoFile + ".tmp", infoFile, true);
        }

        Console.WriteLine($"OldGG listening on https://{address}");

        // Whatever stops this program (POST /shutdown, Ctrl+C, SIGTERM), GG's events end with EVENT_SHUTDOWN.
        var stopping = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using (app.Lifetime.ApplicationStopping.Register(() => stopping.TrySetResult()))
        {
            await stopping.Task;
        }

        await events.Shutdown();
        await app.StopAsync();
    }

    private static string? Option(string[] args, string name, string variable)
    {
        var index = Array.IndexOf(args, name);
        if (index >= 0 && index + 1 < args.Length)
        {
            return args[index + 1];
        }

        return Environment.GetEnvironmentVariable(variable) is { Length: > 0 } value ? value : null;
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=OldGG", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));

        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
