/*
 * Tests the shutdown stack and GG health monitoring. ShutdownStackService runs pushed callbacks in
 * reverse order, gives up on one that exceeds its timeout, keeps the first reason it was given,
 * and calls its exit action after the grace period. GGMonitoringService pings GG's /healthCheck
 * through the "gg" client and shuts the stack down after repeated failures or when no such client
 * exists, but not when it is cancelled.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QuaraTix.Models.Shutdown;
using QuaraTix.Services.GGMonitoring;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.ShutdownStack;

namespace QuaraTix.Tests;

public class ShutdownAndMonitoringTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    private static readonly Logging.ILogger Logger = new Logging.Logger(Serilog.Core.Logger.None);

    [Fact]
    public async Task Shutdown_runs_the_callbacks_last_pushed_first_once_past_one_that_hangs_then_exits_after_the_grace_period()
    {
        var ran = new ConcurrentQueue<string>();
        using var hung = new ManualResetEventSlim();
        var exitedAfter = new TaskCompletionSource<TimeSpan>();
        var clock = Stopwatch.StartNew();
        // The exit action records the elapsed time, so the 300 ms grace period can be measured.
        var stack = new ShutdownStackService(Logger, () => exitedAfter.TrySetResult(clock.Elapsed), TimeSpan.FromMilliseconds(300));
        stack.Push("database", () => ran.Enqueue("database"));
        // This callback hangs past its 100 ms timeout, and the callback pushed before it must
        // still run.
        stack.PushWithTimeout("web server", TimeSpan.FromMilliseconds(100), () => { ran.Enqueue("web server"); hung.Wait(); });
        stack.Push("websocket", () => ran.Enqueue("websocket"));

        var shutdownAt = clock.Elapsed;
        stack.Shutdown(ShutdownReason.FailsToMonitorGGHealth);
        // A second Shutdown does not replace the first reason.
        stack.Shutdown(ShutdownReason.ConsoleCloseSignal);
        // The hung callback is released only after Shutdown has returned, which shows that
        // Shutdown did not wait for it.
        hung.Set();

        Assert.Equal(["websocket", "web server", "database"], ran);
        Assert.True(stack.IsShuttingDown());
        Assert.Equal(ShutdownReason.FailsToMonitorGGHealth, stack.Reason);
        Assert.True(await exitedAfter.Task.WaitAsync(TimeSpan.FromSeconds(5)) - shutdownAt >= TimeSpan.FromMilliseconds(300));
    }

    [Fact]
    public void GG_health_check_shuts_down_on_the_fourth_failed_ping_in_a_row_and_a_healthy_one_resets_the_count()
    {
        // healthy, 3 failures, healthy, then failures: only the run of four ends it.
        var script = new[] { true, false, false, false, true, false, false, false, false, true };
        var pings = 0;
        using var gg = new LoopbackServer(app => app.MapGet("/healthCheck", () =>
        {
            // The index stops at the last entry, so any ping after the tenth reads the final
            // healthy value.
            var healthy = script[Math.Min(Interlocked.Increment(ref pings), script.Length) - 1];
            return healthy
                ? Results.Json(new { healthCheck = new { status = true, db_read = true } })
                : Results.Json(new { healthCheck = new { status = true, db_read = false } }, statusCode: 503);
        }));
        using var host = new EngineServices();
        var clients = host.Get<IHttpClientRepository>();
        // The host's "gg" client is replaced by one that points at the scripted server.
        clients.UnRegister("gg");
        clients.Register("gg", gg.Address, true);
        var stack = new ShutdownStackService(Logger, () => { }, TimeSpan.Zero);

        // MonitorGGHealth blocks until it ends; the 20 s token only bounds a run that goes wrong.
        // The script gives shutdown on ping 9, after one healthy ping, three failures, one healthy
        // ping and four failures.
        new GGMonitoringService(Logger, clients, stack, 3, TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(10))
            .MonitorGGHealth(new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);

        Assert.Equal(9, pings);
        Assert.Equal(ShutdownReason.ApplicationLost, stack.Reason);
        Assert.True(stack.IsShuttingDown());
    }

    [Fact]
    public void GG_health_check_stops_without_shutting_down_when_cancelled_and_shuts_down_at_once_without_a_gg_client()
    {
        using var host = new EngineServices(gg);
        var clients = host.Get<IHttpClientRepository>();
        var cancelled = new ShutdownStackService(Logger, () => { }, TimeSpan.Zero);
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));

        // The monitor pings the healthy fixture until the 300 ms token fires, then returns without
        // shutting down.
        new GGMonitoringService(Logger, clients, cancelled, 3, TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(20)).MonitorGGHealth(cancel.Token);
        clients.UnRegister("gg");
        var orphaned = new ShutdownStackService(Logger, () => { }, TimeSpan.Zero);
        // With no "gg" client and no cancellation, the call has to return on its own by shutting
        // down.
        new GGMonitoringService(Logger, clients, orphaned).MonitorGGHealth(CancellationToken.None);

        Assert.False(cancelled.IsShuttingDown());
        Assert.True(orphaned.IsShuttingDown());
    }
}
