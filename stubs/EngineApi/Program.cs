// Stand-in for the audio engine's local HTTP API (the engine program is not here): the routes that
// QuaraTix's IEngineApiClient calls, over HTTPS on 127.0.0.1 with a self-signed certificate made at
// start. It answers from a devices file and keeps in memory what is posted (EngineState).
//
//   EngineApi [--port N] [--devices FILE] [--gg-info FILE]
//
// --port: the port to listen on (default 0: any free port; the address is printed).
// --devices: the devices file (default: devices.json beside the program).
// --gg-info: old GG's info file ({ address, certPem, token }). The stand-in then registers itself
//   with old GG as the "engine" sub-app (POST /subApps/register, then POST /subApps/ready), giving
//   its address and certificate: QuaraTix reads them from GG's GET /subApps to reach this API.
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using EngineApi;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var port = 0;
var devicesPath = Path.Combine(AppContext.BaseDirectory, "devices.json");
string ggInfoPath = null;
for (var i = 0; i < args.Length; i += 2)
{
    var value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "--port" when int.TryParse(value, out port):
            break;
        case "--devices" when value != null:
            devicesPath = value;
            break;
        case "--gg-info" when value != null:
            ggInfoPath = value;
            break;
        default:
            Console.Error.WriteLine("usage: EngineApi [--port N] [--devices FILE] [--gg-info FILE]");
            return 2;
    }
}

var engine = new EngineState(devicesPath);
var certificate = CreateCertificate();

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
var app = builder.Build();

app.MapGet("/v1/connectedDevices", () => Results.Json(engine.ConnectedDevices()));
app.MapGet("/v1/wirelessDeviceConnectionStatus", () => Results.Json(engine.WirelessDeviceConnectionStatus()));
app.MapGet("/v1/mmDevicesMetadata", () => Results.Json(engine.MmDevicesMetadata()));
app.MapPost("/v2/subAppActions", (JsonObject body) =>
    engine.SetSubAppActions(body) is { } stored ? Results.Json(stored) : Results.BadRequest("subAppName is missing"));
app.MapPost("/v1/device/settings", (DeviceSettingsRequest body) =>
    engine.SetDeviceSettings(body) is { } stored ? Results.Json(stored) : Results.NotFound($"no device named '{body.Device}'"));
app.MapPost("/device/{id:int}/deviceFunction/{feature}", (int id, string feature, JsonObject body) =>
    engine.SetDeviceFunction(id, feature, body) is { } stored ? Results.Json(stored) : Results.NotFound($"no device {id}"));

await app.StartAsync();
var address = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
var hostAndPort = $"127.0.0.1:{address.Port}";
Console.WriteLine($"EngineApi listening on https://{hostAndPort}");

if (ggInfoPath != null && !await RegisterWithOldGG(ggInfoPath, hostAndPort, certificate.ExportCertificatePem()))
{
    await app.StopAsync();
    return 1;
}

await app.WaitForShutdownAsync();
return 0;

static X509Certificate2 CreateCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(IPAddress.Loopback);
    names.AddDnsName("localhost");
    request.CertificateExtensions.Add(names.Build());
    using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    // Reloaded from PKCS#12 so that TLS gets a key it can use on every platform.
    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
}

// The body has the shape of QuaraTix's own registration ({ name, metadata }) with the fields that
// QuaraTix reads back from GET /subApps for the engine: metadata.encryptedWebServerAddress
// (host:port of this HTTPS API) and secretMetadata.encryptedWebServerAddressCertText (its
// certificate). Old GG is reached at its info file's address, with its certificate pinned and its
// token as bearer.
static async Task<bool> RegisterWithOldGG(string infoPath, string hostAndPort, string certPem)
{
    try
    {
        var info = JsonNode.Parse(await File.ReadAllTextAsync(infoPath))!;
        var ggAddress = (string)info["address"]!;
        using var ggCertificate = X509Certificate2.CreateFromPem((string)info["certPem"]!);
        using var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, presented, _, errors) =>
                errors == SslPolicyErrors.None || presented?.RawData.AsSpan().SequenceEqual(ggCertificate.RawData) == true,
        };
        using var gg = new HttpClient(handler) { BaseAddress = new Uri(ggAddress.Contains("://") ? ggAddress : $"https://{ggAddress}") };
        if (info["token"] is JsonValue token && !string.IsNullOrEmpty((string)token))
        {
            gg.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token);
        }

        var registration = new JsonObject
        {
            ["name"] = "engine",
            ["metadata"] = new JsonObject { ["encryptedWebServerAddress"] = hostAndPort },
            ["secretMetadata"] = new JsonObject { ["encryptedWebServerAddressCertText"] = certPem },
        };
        using var registered = await gg.PostAsync("/subApps/register", JsonBody(registration));
        registered.EnsureSuccessStatusCode();
        Console.WriteLine($"EngineApi registered with old GG at {gg.BaseAddress}");

        using var ready = await gg.PostAsync("/subApps/ready", JsonBody(new JsonObject { ["name"] = "engine" }));
        if (!ready.IsSuccessStatusCode)
        {
            Console.Error.WriteLine($"EngineApi: POST /subApps/ready answered {(int)ready.StatusCode}");
        }

        return true;
    }
    catch (Exception e)
    {
        Console.Error.WriteLine($"EngineApi: registration with old GG failed: {e.Message}");
        return false;
    }
}

// Sent whole, with its length, as QuaraTix sends its own registration.
static StringContent JsonBody(JsonNode body) => new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
