// Example of AimTrainer.Launcher as its caller uses it: sends an analytics event through
// AnalyticsService to a listener started here on loopback in GG's place, then preserves and
// recovers a file and a folder with PreservePathInfo.
using System.Net;
using System.Net.Sockets;
using AimTrainer.Launcher;
using AimTrainer.Launcher.Analytics;
using Microsoft.Extensions.DependencyInjection;

// Binding to port 0 lets the system pick a free loopback port, and the listener is stopped at once
// so that HttpListener can take that port.
var port = new TcpListener(IPAddress.Loopback, 0);
port.Start();
var address = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}";
port.Stop();

using var listener = new HttpListener();
// HttpListener requires each prefix to end in a slash.
listener.Prefixes.Add(address + "/");
listener.Start();
// Serves only the first request and returns its method, path and body as one line.
var received = Task.Run(async () =>
{
    var context = await listener.GetContextAsync();
    using var reader = new StreamReader(context.Request.InputStream);
    var line = $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {await reader.ReadToEndAsync()}";
    // Closing the response answers with the default status of 200, which lets the sender's POST
    // finish.
    context.Response.Close();
    return line;
});

// Set before the event is sent, because AppUtility.GetServerEndpoint reads this variable on each
// call.
Environment.SetEnvironmentVariable("GG_SERVER_ADDRESS", address);
var services = new ServiceCollection();
services.AddHttpClient(AnalyticsService.ClientName);
services.AddSingleton<AnalyticsService>();
var analytics = services.BuildServiceProvider().GetRequiredService<AnalyticsService>();

var launched = new LauncherEvent("Launcher Started");
launched.Properties["source"] = "example";
await analytics.SendEventAsync(launched);
Console.WriteLine($"{address} received: {await received}");

var work = Directory.CreateTempSubdirectory("aimtrainer-example-").FullName;
var file = Path.Combine(work, "settings.json");
File.WriteAllText(file, "{}");
var folder = Path.Combine(work, "replays");
Directory.CreateDirectory(folder);
// Runs the same preserve-and-recover round on a file and on a folder, printing after each step
// whether the path exists at its source and at TempPath.
foreach (var path in new[] { file, folder })
{
    var info = new PreservePathInfo(path);
    info.Preserve();
    Console.WriteLine($"preserved {path} in {info.TempPath}: at source {Path.Exists(path)}, aside {Path.Exists(info.TempPath)}");
    info.Recover();
    Console.WriteLine($"recovered {path}: at source {Path.Exists(path)}, aside {Path.Exists(info.TempPath)}");
}
// The recursive delete removes the work folder with everything left in it.
Directory.Delete(work, true);
