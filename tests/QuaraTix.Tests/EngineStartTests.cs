/*
 * Runs the built engine as a process and checks how it starts and stops. A second instance must
 * quit when the engine's named mutex is already held. GG's shutdown event must run the shutdown
 * handlers in the reverse of their push order and end the process with exit code 0. Both tests
 * judge what happened from the engine's output lines.
 */
using System.Text.RegularExpressions;

namespace QuaraTix.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel, so the engine processes these tests start
/// don't overlap.
/// </summary>
[Collection(EngineHost.Collection)]
public class EngineStartTests
{
    [Fact]
    public void A_second_instance_exits_on_the_mutex()
    {
        var folder = Directory.CreateTempSubdirectory("quaratix-second-");
        // This test holds the engine's mutex, as a first engine would.
        using var mutex = new Mutex(true, "Global\\SteelSeriesQuaraTix", out var created);
        // When the mutex already existed, the constructor gives no ownership, so WaitOne(0) takes
        // it without blocking; the assert makes sure the test holds it before the engine starts.
        Assert.True(created || mutex.WaitOne(0));
        try
        {
            var (engine, output) = EngineHost.RunEngine(folder.FullName, []);
            using (engine)
            {
                Assert.True(engine.WaitForExit(60000));
                // The timed wait can return before the redirected output has been read to its end;
                // this untimed wait waits for that, so output.All is complete for the asserts
                // below.
                engine.WaitForExit();
                Assert.Equal(0, engine.ExitCode);
                Assert.Contains(output.All, l => l.Contains("Another instance of SteelSeriesQuaraTix.exe is already running"));
                Assert.DoesNotContain(output.All, l => l.Contains("Web App Listening"));
            }
        }
        finally
        {
            mutex.ReleaseMutex();
            folder.Delete(true);
        }
    }

    [Fact]
    public void On_GGs_shutdown_event_the_pushed_steps_run_in_reverse_and_the_engine_exits()
    {
        using var host = new EngineHost();

        host.SendGGEvent("EVENT_SHUTDOWN");

        Assert.True(host.Engine.WaitForExit(60000));
        Assert.Equal(0, host.Engine.ExitCode);
        // The lazy group stops at the first outcome word, so "Shutdown handler GG WebSocket
        // completed" yields "GG WebSocket". Handlers that timed out or could not finish are kept
        // too, so the assert checks order alone.
        var handlers = host.Output.All.Select(l => Regex.Match(l, @"Shutdown handler (.+?) (completed|timed out|could not)"))
            .Where(m => m.Success).Select(m => m.Groups[1].Value);
        Assert.Equal(
        [
            "Stream redirection error service", "Status service", "Sonar heart beat service", "Engine events",
            "GG user logged out notifications", "GG user logged in notifications", "VAD Service", "VAD monitoring service",
            "VAD usage monitoring service", "Audio session service", "Device notification tracking service",
            "ActionsEventsHandlers Service", "Fallback service", "GG localization events", "GG WebSocket",
            "GG Monitoring Service", "HTTP Clients", "Web Server", "Trigger Quit Event"
        ], handlers);
    }
}
