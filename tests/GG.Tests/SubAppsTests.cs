/*
 * Sub-app lifecycle tests on GGServicesHost. Each test installs a shell script as a sub-app that
 * appends a line to a data file every time it starts, so the line count tells how many starts took
 * place. The tests cover the variables and arguments given at start, disabling without a restart,
 * restarts after crashes, and old GG's missing and crashing cases. A last test registers old GG
 * through the info file that the script writes to OLDGG_INFO, with an in-process HTTPS server
 * playing old GG.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using GG.Services.KeyboardShortcuts;
using GG.Services.SubApps;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GG.Tests;

public class SubAppsTests
{
    [Fact]
    public void A_sub_app_is_started_with_GGs_address_and_stopped_without_a_restart()
    {
        using var host = new GGServicesHost();
        // The script appends the server address, the certificate text and its arguments, joined by
        // "|". exec then replaces the shell with sleep, so the sub-app stays running as that
        // process.
        host.InstallSubApp("performanceCoach", $"echo \"$GG_SERVER_ADDRESS|$GG_CERT_TEXT|$*\" >> '{host.DataFile("coach")}'\nexec sleep 30");
        var subApps = host.Get<ISubAppsService>();

        subApps.EnableSubApp("performanceCoach", ["-mode", "performance-coach"]);
        GGServicesHost.WaitUntil(() => host.Lines("coach").Length == 1);
        Assert.True(subApps.IsSubAppRunning("performanceCoach"));
        Assert.Equal($"https://127.0.0.1:{GGServicesHost.Port}|{GGServicesHost.CertPem}|-mode performance-coach", host.Lines("coach")[0]);

        subApps.DisableSubApp("performanceCoach");
        // The pause gives a restart, if one happened, time to append a second line.
        Thread.Sleep(1000);

        Assert.False(subApps.IsSubAppRunning("performanceCoach"));
        Assert.Single(host.Lines("coach"));
    }

    [Fact]
    public void A_crashing_sub_app_is_restarted_three_times()
    {
        using var host = new GGServicesHost();
        // This script exits with code 3 straight after each start.
        host.InstallSubApp("engine", $"echo started >> '{host.DataFile("engine")}'\nexit 3");
        var subApps = host.Get<ISubAppsService>();

        subApps.EnableSubApp("engine");
        // Four lines mean the first start plus three restarts. The wait also requires that the
        // sub-app is no longer running.
        GGServicesHost.WaitUntil(() => host.Lines("engine").Length == 4 && !subApps.IsSubAppRunning("engine"));
        // This extra pause would reveal a fifth start.
        Thread.Sleep(500);

        Assert.Equal(4, host.Lines("engine").Length);
        Assert.Equal(3, subApps.GetSubApp("engine").ExitCode);
        // A crashing ordinary sub-app does not trigger GG's shutdown.
        Assert.False(host.Exited);
    }

    [Fact]
    public void A_missing_old_GG_leaves_GG_running_and_a_crashing_one_shuts_GG_down_after_its_retries()
    {
        using (var host = new GGServicesHost())
        {
            // No executable exists at the old GG path in this host, so nothing starts and GG keeps
            // running.
            host.Get<ISubAppsService>().AutoStartOldGG();
            Thread.Sleep(500);

            Assert.False(host.Get<ISubAppsService>().IsSubAppRunning("oldGG"));
            Assert.False(host.Exited);
        }

        using (var host = new GGServicesHost())
        {
            host.InstallSubApp("oldGG", $"echo started >> '{host.DataFile("oldGG")}'\nexit 3");

            host.Get<ISubAppsService>().AutoStartOldGG();
            // After old GG's last retry fails, the shutdown stack runs and sets Exited.
            GGServicesHost.WaitUntil(() => host.Exited);

            // As with the engine, one start plus three restarts gives four lines.
            Assert.Equal(4, host.Lines("oldGG").Length);
        }
    }

    [Fact]
    public async Task Old_GG_is_registered_from_the_file_it_writes_and_GGs_calls_reach_it()
    {
        // Old GG's server: HTTPS on loopback with its own certificate, as the info file gives it.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The certificate is valid from a day before now to a day after, so small clock
        // differences don't matter.
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Exporting to PKCS#12 and loading it back gives a certificate with its private key
        // attached, for UseHttps.
        using var certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the system pick a free port, which is read back from oldGG.Urls after start.
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)));
        await using var oldGG = builder.Build();
        var requests = new List<string>();
        // Every request that reaches this route records its path.
        oldGG.MapGet("/keyboardShortcuts", (HttpContext context) => { requests.Add(context.Request.Path); return Results.Json(Array.Empty<object>()); });
        await oldGG.StartAsync();

        using var host = new GGServicesHost();
        var info = new JsonObject { ["address"] = $"127.0.0.1:{new Uri(oldGG.Urls.First()).Port}", ["certPem"] = certificate.ExportCertificatePem() };
        // The quoted heredoc marker stops the shell from expanding anything inside the JSON it
        // writes to $OLDGG_INFO.
        host.InstallSubApp("oldGG", $"cat > \"$OLDGG_INFO\" <<'EOF'\n{info.ToJsonString()}\nEOF\nexec sleep 30");
        var subApps = host.Get<ISubAppsService>();

        subApps.AutoStartOldGG();
        // IsReady is set once the info file has been read.
        GGServicesHost.WaitUntil(() => subApps.GetSubApp("oldGG").IsReady);
        // GetAll must call old GG, and the request must reach exactly the server named in the info
        // file.
        host.Get<IKeyboardShortcutsService>().GetAll();

        Assert.Equal(info["address"]!.GetValue<string>(), subApps.GetSubApp("oldGG").Metadata.EncryptedWebServerAddress);
        Assert.Equal(["/keyboardShortcuts"], requests);
    }
}
