/*
 * Starts a local backend. It merges command-line options, builds configuration, logging and a TLS
 * certificate, fills the DI container, and allows one running instance through a named system
 * mutex. Two Kestrel servers listen on loopback: a primary HTTPS app for controllers and
 * WebSockets, and a plain HTTP external app whose socket messages are forwarded into the primary
 * connection manager. Resolved services push cleanup actions onto a shutdown service; its first
 * action, pushed when it is created, sets a quit event. Main blocks on that event, then stops both
 * servers, releases the mutex and closes logging.
 */
using AspNetCore.Proxy;
using AspNetCore.Proxy.Options;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using GG.API.Controllers;
using GG.Database;
using GG.Executable;
using GG.Executable.CommandLine;
using GG.Executable.ExternalApi;
using GG.Executable.Extensions;
using GG.Executable.Middleware;
using GG.Executable.Utilities;
using GG.Interop.Services.Registry;
using GG.Interop.Services.WindowEvents;
using GG.IoC.Extensions;
using GG.Logging.Configuration;
using GG.Models.ApplicationConfiguration;
using GG.Models.CoreProps;
using GG.Models.SubApps;
using GG.Models.WebSocket;
using GG.Services.AimTools.PerformanceCoach;
using GG.Services.Analytics;
using GG.Services.AppID;
using GG.Services.ApplicationConfiguration;
using GG.Services.Authentication;
using GG.Services.CoreProps;
using GG.Services.DeviceModuleLoader;
using GG.Services.ForegroundAppDetection;
using GG.Services.GGProxy;
using GG.Services.HttpClients;
using GG.Services.InputLib;
using GG.Services.PowerEvents;
using GG.Services.Shutdown;
using GG.Services.Socket.Server;
using GG.Services.SubApps;
using GG.Services.SubApps.ProcessManager;
using GG.Services.Taskbar;
using Mapster;
using OSStandIns;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.Logging;
using System.IO.Abstractions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using static GG.Services.Constants;

internal class Program
{
    /// <summary>
    /// All registrations must happen before builder.Build(), and services are resolved only after
    /// it. A second instance ends at the mutex check, after asking the running one to open through
    /// TriggerDeeplink and before any port is chosen.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // Console logging is set up before anything else and released only at the very end of
        // Main, after the log is closed.
        LoggingConfiguration.InitializeConsole();

        // This is due to the complex merging logic we have for command line args
        var commandLineConfig = await CommandLineUtility.GetCommandLineConfigOptionsAsync(args);

        // Pass the merged arguments to the web application builder
        var appOptions = CreateWebApplicationOptions(commandLineConfig.Args);
        // The builder gets the merged args from CommandLineUtility, not the raw ones, and
        // CreateWebApplicationOptions fixes its environment to Production.
        var builder = WebApplication.CreateBuilder(appOptions);

        IFileSystem fs = new FileSystem();
        builder.Services.AddSingleton(fs);

        // This is constructed directly rather than through DI because its values (debug flag, log
        // path, version, database path) are needed while the container is still being configured.
        // The same instance is then registered as a singleton.
        var applicationConfigurationService = new ApplicationConfigurationService(commandLineConfig, fs);
        builder.Services.AddSingleton<IApplicationConfigurationService>(applicationConfigurationService);

        var windowsRegistryService = new WindowsRegistryService();
        builder.Services.AddSingleton<IWindowsRegistryService>(windowsRegistryService);

        // Default providers are cleared so that logging goes through the logger returned by
        // AddGGLogging, which Main also uses directly.
        builder.Logging.ClearProviders();
        var logger = builder.Services.AddGGLogging(
            applicationConfigurationService,
            applicationConfigurationService.EnableDebugLog,
            applicationConfigurationService.LogsPath);

        // A version of 0.0.0 is treated as unset, and version.json under InstallPath is tried
        // instead. If parsing throws, the error is logged and 0.0.0 is kept. The version is read
        // again later for the remote client's User-Agent.
        if (applicationConfigurationService.AppVersion.ToString() == "0.0.0")
        {
            try
            {
                applicationConfigurationService.AppVersion = global::GG.Services.ApplicationConfiguration.VersionUtility.ParseVersionFromVersionJson(fs, applicationConfigurationService.InstallPath);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to parse version from version.json");
            }
        }

        IServerCertificateService registerServiceCertificateService = null;

        X509Certificate2 cert = null;
        // The pre-generated certificate, found through the registry service, is preferred. Any
        // exception is only logged, so generation below can take over.
        try
        {
            cert = SelfSignedCertificateUtility.UsePreGeneratedCertificate(windowsRegistryService);
        }
        catch (Exception ex)
        {
            logger.Error("Unable to use pre-generated self signed certificate: " + ex.Message);
            logger.Error(ex.StackTrace ?? "");
        }

        // This branch is also reached when UsePreGeneratedCertificate returns null without
        // throwing. If generation fails as well, the exception is rethrown and startup ends,
        // because the HTTPS listener and ProcessManagerService both use cert.
        if (cert == null)
        {
            try
            {
                cert = SelfSignedCertificateUtility.GenerateSelfSignedCertificate();
            }
            catch (Exception ex)
            {
                logger.Error("Unable to create self signed certificate: " + ex.Message);
                logger.Error(ex.StackTrace ?? "");
                throw;
            }
        }

        // The event starts unset, and Main blocks on it near the end. The using disposes it when
        // Main returns.
        using var quitEvent = new ManualResetEvent(initialState: false);

        // Setup reverse HTTP proxy
        builder.Services.AddProxies();

        // Setup register service certificate service
        registerServiceCertificateService = builder.Services.AddServerCertificateService(logger);

        // Register Clients
        builder.Services.AddHttpClient(HttpClients.GG_HTTP_CLIENT_NAME)
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback =
                    HttpClientHandler.DangerousAcceptAnyServerCertificateValidator,
            });

        // This named client is for outbound remote calls. Its User-Agent carries the app version
        // as it stands when the client is configured.
        builder.Services.AddHttpClient(HttpClients.REMOTE_HTTP_CLIENT_NAME)
            .ConfigureHttpClient(c =>
            {
                c.DefaultRequestHeaders.UserAgent.ParseAdd($"AldeDor/{applicationConfigurationService.AppVersion}");
            });

        // Setup IO Lib
        builder.Services.AddIOLib();

        var corePropsService = new CorePropsService(applicationConfigurationService, logger, fs);
        builder.Services.AddSingleton<ICorePropsService>(corePropsService);

        // Null means the name is already held or access was denied. Main then returns before
        // ports, servers or sub-apps are set up. The using only disposes the handle; the mutex is
        // released explicitly after both servers stop.
        using var uniqueMutex = CreateUniqueMutex(corePropsService, applicationConfigurationService);
        if (uniqueMutex == null)
        {
            logger.Debug("Duplicate instance of GGEZ already found, exiting before initialization...");

            return;
        }

        // port serves the primary HTTPS server, is handed to ProcessManagerService and is written
        // to core props. externalPort serves the plain external API.
        var (port, externalPort) = WebServerUtlity.GeneratePort(logger);

        // We still need the external web socket manager before the app builders are created
        var externalWebSocketConnectionManager = new WebSocketConnectionManager(logger);

        // IOC - Services
        builder.Services
            .AddSingleton<IGGProxyService, GGProxyService>(provider => ActivatorUtilities.CreateInstance<GGProxyService>(provider))
            .AddSingleton<IProcessManagerService, ProcessManagerService>(provider => ActivatorUtilities.CreateInstance<ProcessManagerService>(provider, port, cert.ExportCertificatePem()))
            .AddSingleton<IShutdownStackService, ShutdownStackService>(provider =>
            {
                // The shutdown service is created lazily on first resolve. "Trigger Quit Event" is
                // pushed at creation, so it precedes every entry Main pushes after resolving the
                // service.
                var shutdownService = ActivatorUtilities.CreateInstance<ShutdownStackService>(provider);

                shutdownService.Push("Trigger Quit Event", () =>
                {
                    quitEvent.Set();
                });

                return shutdownService;
            })
            .AddSingleton<IAuthenticationService>(new AuthenticationService(applicationConfigurationService, fs))
            .AddSingleton<IDeviceModuleLoader, DeviceModuleLoader>(provider => ActivatorUtilities.CreateInstance<DeviceModuleLoader>(provider))
            .AddSingleton(TimeProvider.System);

        // Setup Mapster adapters
        builder.Services.AddMapster();

        // Setup DbContext
        builder.Services
            .AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>()
            .AddSingleton<IDbContextFactory, DbContextFactory>(provider => ActivatorUtilities.CreateInstance<DbContextFactory>(
                provider,
                Path.Combine(applicationConfigurationService.DatabasePath, "ggez.db")
            ));
        if (!OperatingSystem.IsWindows())
        {
            builder.Services.AddOperatingSystemStandIns();
        }
        builder.Services.AddGGByConventions();
        builder.Services.AddEntityFrameworkSqlite();

        // Setup App ID Service
        builder.Services.AddSingleton<IAppIDService>(new AppIDService(applicationConfigurationService, logger, fs));

        // Register the external API with the DI container
        builder.Services
            .AddControllers()
            .AddApplicationPart(typeof(HealthCheckController).Assembly);

        // Configure Kestrel
        builder.WebHost.UseKestrel(options =>
        {
            // The primary server binds to loopback only and serves HTTPS with the certificate
            // chosen above.
            options.Listen(IPAddress.Loopback, port, listenOptions =>
            {
                listenOptions.UseHttps(cert);
            });
        });

        // Configure GGProxy
        ISubAppsService? subAppsService = null;
        // This local function captures subAppsService, which is still null here. The variable is
        // assigned after Build, before the server starts, and is read only when a request hits the
        // handler.
        Func<StatusCodeContext, Task> CreateStatusCodePageReExecuteHandler()
        {
            // oldGGUri is cached across requests. It stays null until the sub-app metadata yields
            // an address, so each request retries until then.
            string? oldGGUri = null;

            var ggProxyOptions = HttpProxyOptionsBuilder
                .Instance
                .WithHttpClientName(HttpClients.GG_HTTP_CLIENT_NAME)
                .Build();

            return async statusCodeContext =>
            {
                if (oldGGUri == null)
                {
                    try
                    {
                        SubApp subApp = subAppsService!.GetSubApp(SubApps.OLD_GG);
                        if (string.IsNullOrEmpty(subApp.Metadata?.EncryptedWebServerAddress))
                        {
                            return;
                        }

                        var addressParts = subApp.Metadata.EncryptedWebServerAddress.Split(':');
                        oldGGUri = new UriBuilder("https", addressParts[0], int.Parse(addressParts[1])).Uri.AbsoluteUri.TrimEnd('/');
                    }
                    catch
                    {
                        return;
                    }
                }

                var context = statusCodeContext.HttpContext;

                if (context.Response.StatusCode == 404)
                {
                    var requestFeature = context.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpRequestFeature>();

                    if (requestFeature is not null)
                    {
                        await AspNetCore.Proxy.Basic.HttpProxyAsync(context, oldGGUri + requestFeature.RawTarget, ggProxyOptions);
                    }
                }
            };
        }

        // After Build the primary service collection is fixed, and everything below resolves from
        // app.Services.
        var app = builder.Build();

        WebApplicationOptions externalWebApiAppOptions = new()
        {
            ApplicationName = AppDomain.CurrentDomain.FriendlyName
        };

        // A second, independent app on plain HTTP at loopback:externalPort. Its one endpoint is
        // the /externalSock WebSocket, and it logs through the shared logger passed in.
        var externalWebApiAppBuilder = WebApplication.CreateBuilder(externalWebApiAppOptions);
        externalWebApiAppBuilder.Logging.ClearProviders();

        externalWebApiAppBuilder.WebHost.UseKestrel((options) =>
        {
            options.Listen(IPAddress.Loopback, externalPort);
        });

        var externalWebApiApp = externalWebApiAppBuilder.Build();

        externalWebApiApp.UseWebSockets();

        externalWebApiApp.MapGet("/externalSock", (context) =>
        {
            return ExternalWebSocketEndpoint.Connect(context, externalWebSocketConnectionManager, logger);
        });

        var primaryWebSocketConnectionManager = app.Services.GetRequiredService<IWebSocketConnectionManager>();

        // Messages that arrive on external sockets in the DEFAULT_GG group, with an empty event
        // name filter, are forwarded by connection id to the primary manager's DEFAULT_GG group.
        // This bridges the two servers.
        externalWebSocketConnectionManager.RegisterReceiveDelegate(ConnectionGroup.DEFAULT_GG, string.Empty, (sender, id, eventName, message) =>
        {
            primaryWebSocketConnectionManager.ForwardMessage(id, ConnectionGroup.DEFAULT_GG, message);
        });

        // Configure the HTTP request pipeline.
        if (applicationConfigurationService.Environment == Env.Development)
        {
            app.UseHttpRequestLogging();

            app.UseDeveloperExceptionPage();
        }

        app.UseWebSockets();

        // Initialize the input lib.
        var services = app.Services;

        // Resolving here constructs singletons eagerly. Most services resolved below get a
        // matching cleanup entry on the shutdown service.
        services.GetRequiredService<IInputLibService>().Initialize();

        // Assigning here gives the 404 handler a non-null sub-apps service before the server
        // starts.
        subAppsService = services.GetRequiredService<ISubAppsService>();

        var shutdownService = services.GetRequiredService<IShutdownStackService>();

        var performanceCoachService = services.GetRequiredService<IPerformanceCoachService>();
        performanceCoachService.Initialize();

        shutdownService.Push("Dispose Performance Coach Service", () => performanceCoachService.Dispose());

        var analyticsService = services.GetRequiredService<IAnalyticsService>();

        shutdownService.Push("Flush Analytics", () => analyticsService.Shutdown());

        var powerEventsService = services.GetRequiredService<IPowerEventsService>();

        shutdownService.Push("Unsubscribe Power Events", () => powerEventsService.Dispose());

        var focusWindowEventsService = services.GetRequiredService<IFocusWindowEventsService>();

        shutdownService.Push("Unsubscribe Focus Window Events", () => focusWindowEventsService.Dispose());

        var foregroundAppDetectionService = services.GetRequiredService<IForegroundAppDetectionService>();

        shutdownService.Push("Dispose Foreground App Detection Service", () => foregroundAppDetectionService.Dispose());

        var taskbarService = services.GetRequiredService<ITaskbarService>();
        shutdownService.Push("Dispose Taskbar Service", () => taskbarService.Dispose());

        // Opening from the taskbar sends the same start request that a second launch sends.
        taskbarService.SetOpenFn(() =>
        {
            TriggerDeeplink(corePropsService, applicationConfigurationService);
        });

        // Shutdown runs on a pool thread so the taskbar callback returns at once, even though the
        // cleanup includes disposing the taskbar service itself.
        taskbarService.SetQuitFn(() =>
        {
            Task.Run(() => shutdownService.Shutdown(ShutdownReasons.TASKBAR));
        });

        // The address is written before either server is started by SetupAppLifetimeEvents.
        corePropsService.WriteGGAddress($"{IPAddress.Loopback}:{port}");

        var windowEventsService = services.GetRequiredService<IWindowEventsService>();
        // Pushing StopWaiting lets a shutdown started elsewhere end the WaitForExit in the
        // background task below.
        shutdownService.Push("Stop Window Event Service", () =>
        {
            windowEventsService.StopWaiting();
        });

        // When the window events service reports exit, shutdown runs with the SIGNAL reason.
        _ = Task.Run(async () =>
        {
            await windowEventsService.WaitForExit();
            shutdownService.Shutdown(ShutdownReasons.SIGNAL);
        });

        // The status code handler is added after WebSockets and before the controllers are mapped.
        app.UseStatusCodePages(CreateStatusCodePageReExecuteHandler());

        // Device support is optional. When it is on, the IO lib is filtered to devices whose file
        // handle opens, and device modules are loaded before the controllers are mapped.
        if (applicationConfigurationService.EnableDeviceSupport)
        {
            var deviceFilterParams = new DeviceFilterParams
            {
                IncludeAllSteelSeriesDevices = true,

                // Will only include devices where we can successfully open a file handle
                RequireFileHandle = true,

                AdditionalDevices = [],
            };

            var ioLib = app.Services.GetRequiredService<IIOLib>();
            ioLib.Initialize(deviceFilterParams);

            var deviceModuleLoader = services.GetRequiredService<IDeviceModuleLoader>();

            // Waited here, not awaited: the rest of Main must stay on the thread that owns the mutex.
            deviceModuleLoader.Initialize().GetAwaiter().GetResult();
        }

        app.MapControllers();

        // Setup app cleanup
        SetupAppLifetimeEvents(app, logger, port, shutdownService);

        RunExternalWebApi(externalWebApiApp, logger, externalPort);

        // Make sure we can start the web server before launching other processes
        subAppsService.AutoStartOldGG(commandLineConfig.OldGGArgs);

        // Wait until shutdown event
        quitEvent.WaitOne();

        // Stop applications
        var stopAppTasks = new List<Task>()
        {
            app.StopAsync(),
            app.WaitForShutdownAsync(),
            externalWebApiApp.StopAsync(),
            externalWebApiApp.WaitForShutdownAsync(),
        };

        // Wait for both servers to completely stop
        Task.WaitAll([.. stopAppTasks]);

        // Mutex ownership is per thread, so this must run on the thread that acquired it in
        // CreateUniqueMutex. Releasing from another thread throws ApplicationException.
        uniqueMutex.ReleaseMutex();

        LoggingConfiguration.CloseLog();
        LoggingConfiguration.ReleaseConsole();
    }

    /// <summary>
    /// The environment is fixed to Production whatever the args say, and the process's friendly
    /// name is used as the application name.
    /// </summary>
    internal static WebApplicationOptions CreateWebApplicationOptions(string[] args)
    {
        return new WebApplicationOptions
        {
            Args = args,
            ApplicationName = AppDomain.CurrentDomain.FriendlyName,
            EnvironmentName = Environments.Production
        };
    }

    /// <summary>
    /// Opens or creates a named mutex in the Global namespace and asks for initial ownership. If
    /// the name already existed, the running instance is asked to open and null is returned. If
    /// access is denied, null is returned without that request.
    /// </summary>
    internal static Mutex? CreateUniqueMutex(ICorePropsService corePropsService, IApplicationConfigurationService applicationConfigurationService)
    {
        Mutex? uniqueMutex = null;

        try
        {
            // Initial ownership is granted only when this call creates the mutex. mutexCreated
            // false means another process holds the name.
            uniqueMutex = new Mutex(true, "Global\\VelreVo", out bool mutexCreated);

            if (!mutexCreated)
            {
                TriggerDeeplink(corePropsService, applicationConfigurationService);

                return null;
            }
        }
        catch (UnauthorizedAccessException)
        {
            return null;
        }

        return uniqueMutex;
    }

    /// <summary>
    /// Posts {"args":[DeepLinkUrl]}, or {"args":[]} when none is set, to the startClient endpoint
    /// at the address in core props, and blocks until a reply. Any exception, such as an
    /// unreachable address, is swallowed so callers carry on.
    /// </summary>
    internal static void TriggerDeeplink(ICorePropsService corePropsService, IApplicationConfigurationService applicationConfigurationService)
    {
        CoreProps? coreProps = corePropsService.GetCoreProps();

        try
        {
            var uri = new Uri("https://" + coreProps.GGEncryptedAddress);
            var url = $"{uri}startClient";

            using var handler = new HttpClientHandler();
            // Every server certificate is accepted, as the running instance serves a self-signed
            // one.
            handler.ServerCertificateCustomValidationCallback = (message, certificate2, chain, errors) => true;

            using HttpClient client = new(handler);
            using StringContent jsonContent = new(
                JsonSerializer.Serialize(new
                {
                    args = applicationConfigurationService.DeepLinkUrl != null ? new string[] { applicationConfigurationService.DeepLinkUrl } : []
                }),
                Encoding.UTF8,
                "application/json");

            // The response is discarded; only the wait for completion matters.
            _ = client.PostAsync(url, jsonContent).GetAwaiter().GetResult();
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Registers lifetime log lines and a stopping hook that runs the shutdown service, then starts
    /// the server without awaiting. app.StopAsync at the end of Main also fires
    /// ApplicationStopping, so Shutdown is called again at that point.
    /// </summary>
    internal static void SetupAppLifetimeEvents(WebApplication app, SteelSeries.GG.Logging.ILogger logger, int port, IShutdownStackService shutdownService)
    {
        var lifetime = app.Lifetime;

        lifetime.ApplicationStarted.Register(() => logger.Debug($"GGEZ started on port {port}..."));

        lifetime.ApplicationStopping.Register(() =>
        {
            logger.Debug("GGEZ application stopping...");

            shutdownService.Shutdown(ShutdownReasons.SIGNAL);
        });

        lifetime.ApplicationStopped.Register(() => logger.Debug("GGEZ application stopped..."));

        // Start web server
        app.StartAsync();

        // Listening addresses are logged only when the host environment is Development or Staging.
        if (app.Environment.IsDevelopment() || app.Environment.IsStaging())
        {
            foreach (var address in app.Urls)
            {
                logger.Information($"Listening on " + address);
            }
        }
    }

    /// <summary>
    /// Like SetupAppLifetimeEvents, but with no stopping hook, so stopping the external API never
    /// runs the shutdown service.
    /// </summary>
    internal static void RunExternalWebApi(WebApplication externalApp, SteelSeries.GG.Logging.ILogger logger, int externalPort)
    {
        var lifetime = externalApp.Lifetime;

        lifetime.ApplicationStarted.Register(() => logger.Debug($"GGEZ external API started on port {externalPort}..."));
        lifetime.ApplicationStopped.Register(() => logger.Debug("GGEZ external API application stopped..."));

        externalApp.StartAsync();
    }
}
