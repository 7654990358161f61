/*
 * Builds a dependency-injection container of GG's services for a test, rooted in a new temporary
 * folder with install and data subfolders that Dispose deletes again. The configuration, logger,
 * mapper, database factory, proxy, process manager and shutdown stack are registered by hand, and
 * the rest come from AddOperatingSystemStandIns and the convention scan over three assemblies.
 * Tests resolve services through Get, place sub-app scripts with InstallSubApp, read what those
 * scripts write into the data folder through DataFile and Lines, and poll for results with
 * WaitUntil. The shutdown stack's exit callback only sets Exited, which tests poll.
 */
using System.IO.Abstractions;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Interop.Services.WindowEvents;
using GG.IoC.Extensions;
using GG.Logging.Loggers;
using GG.Models.ApplicationConfiguration;
using GG.Services.ApplicationConfiguration;
using GG.Services.GGProxy;
using GG.Services.Shutdown;
using GG.Services.SubApps;
using GG.Services.SubApps.ProcessManager;
using MapsterMapper;
using Microsoft.Extensions.DependencyInjection;
using OSStandIns;

namespace GG.Tests;

/// <summary>
/// GG's services joined as GG's start joins them, on the operating-system stand-ins, in a fresh
/// install and data folder; the shutdown stack records its exit instead of ending the test run.
/// </summary>
internal sealed class GGServicesHost : IDisposable
{
    /// <summary>
    /// Both values go to ProcessManagerService's constructor, and SubAppsTests expects them back in
    /// a started sub-app's GG_SERVER_ADDRESS and GG_CERT_TEXT variables.
    /// </summary>
    public const int Port = 6327;
    public const string CertPem = "GG certificate";

    /// <summary>
    /// A new Guid per host keeps hosts that run at the same time out of each other's folders.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "gg-services-" + Guid.NewGuid());
    private readonly ServiceProvider _services;

    /// <summary>
    /// Volatile so that the polling loop in WaitUntil sees a write made on whatever thread runs the
    /// shutdown callback.
    /// </summary>
    public volatile bool Exited;

    public GGServicesHost()
    {
        var fileSystem = new FileSystem();
        var configuration = new ApplicationConfigurationService(new AppConfigOptions
        {
            Environment = Env.Development,
            InstallPath = Path.Combine(_root, "install"),
            DataPath = Path.Combine(_root, "data"),
        }, fileSystem);
        // Serilog's Logger.None discards every event, so these tests produce no log output.
        var logger = new Logger(Serilog.Core.Logger.None);

        // The factory lambdas run when a service is first resolved. ActivatorUtilities fills the
        // remaining constructor parameters from the provider, and Port and CertPem are passed in
        // directly. The database file sits under the configuration's DatabasePath inside the
        // temporary root.
        _services = new ServiceCollection()
            .AddSingleton<IFileSystem>(fileSystem)
            .AddSingleton<IApplicationConfigurationService>(configuration)
            .AddSingleton<SteelSeries.GG.Logging.ILogger>(logger)
            .AddSingleton<ISubAppLogger>(logger)
            .AddSingleton<IMapper>(new Mapper())
            .AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>()
            .AddSingleton<IDbContextFactory>(provider => new DbContextFactory(Path.Combine(configuration.DatabasePath, "ggez.db"), provider, logger))
            .AddSingleton<IGGProxyService>(provider => ActivatorUtilities.CreateInstance<GGProxyService>(provider))
            .AddSingleton<IProcessManagerService>(provider => ActivatorUtilities.CreateInstance<ProcessManagerService>(provider, Port, CertPem))
            .AddSingleton<IShutdownStackService>(provider => new ShutdownStackService(
                provider.GetRequiredService<IWindowEventsService>(), logger, () => Exited = true, TimeSpan.Zero))
            .AddOperatingSystemStandIns()
            .AddGGByConventions([typeof(SubAppsService).Assembly, typeof(IWindowEventsService).Assembly, typeof(GGDbContext).Assembly])
            .BuildServiceProvider();
    }

    public IApplicationConfigurationService Configuration => Get<IApplicationConfigurationService>();

    /// <summary>
    /// GetRequiredService throws when nothing is registered for T, so a missing registration fails
    /// the test at once.
    /// </summary>
    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Writes a shell script as the sub-app's executable, where the process host looks for it.
    /// </summary>
    public void InstallSubApp(string name, string script)
    {
        // "oldGG" goes to the configured client executable path. Any other name goes to
        // install/apps/name/name, so "engine" becomes root/install/apps/engine/engine.
        var path = name == "oldGG"
            ? Configuration.GGClientExecutablePath
            : Path.Combine(Configuration.InstallPath, "apps", name, name);
        // The parent folders don't exist in a fresh install folder. The null-forgiving operator
        // holds because a full file path always has a directory.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The shebang line makes the file run under /bin/sh, and the trailing newline ends the
        // script's last line.
        File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
        // The owner is given read, write and execute rights so the process host can start the
        // file. File.SetUnixFileMode throws on Windows, so these tests need a Unix system.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    public string DataFile(string name) => Path.Combine(Configuration.DataPath, name);

    /// <summary>
    /// A missing file yields an empty array, so polls on line counts can start before a script has
    /// written anything.
    /// </summary>
    public string[] Lines(string name) => File.Exists(DataFile(name)) ? File.ReadAllLines(DataFile(name)) : [];

    public static void WaitUntil(Func<bool> condition, int seconds = 10)
    {
        // Polls every 50 ms. Each pass tests the condition before the deadline, so a condition
        // that becomes true in the last interval still passes. Once the deadline has passed, the
        // assertion fails with "timed out".
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        // The provider is disposed first, so disposable singletons are released before the files
        // under the root are deleted.
        _services.Dispose();
        Directory.Delete(_root, recursive: true);
    }
}
