/*
 * Starts the process as a single instance. It registers services in a DI collection, builds the
 * container together with an ASP.NET Core web server, runs a fixed sequence of startup steps that
 * connect to GG and start the audio services, then blocks until a shutdown is requested. Each step
 * that starts something pushes a named undo action onto a shared shutdown stack service. That
 * service is made before anything else, so the console and process-exit handlers can reach it. All
 * registrations must be added before StartWebServer, because the container is built from the
 * collection at that point.
 */
using AutoMapper;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Executable.Extensions;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.Interfaces.WindowsAPI;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Models.Events.User;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Shutdown;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.ApplicationRegistration;
using QuaraTix.Services.AudioDeviceStatus;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Recorders;
using QuaraTix.Services.AudioSessions;
using QuaraTix.Services.ChatMix;
using QuaraTix.Services.Configs;
using QuaraTix.Services.Configs.AudioSettings;
using QuaraTix.Services.DeviceMetadatas;
using QuaraTix.Services.Engine;
using QuaraTix.Services.EventActionHandlers;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.Features.Watchers;
using QuaraTix.Services.GGLocalization;
using QuaraTix.Services.GGMonitoring;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.GGWebSocket.Sockets.Client;
using QuaraTix.Services.Heartbeat;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Onboarding;
using QuaraTix.Services.OperatingSystem;
using QuaraTix.Services.Os;
using QuaraTix.Services.Overlays;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.ShutdownStack;
using QuaraTix.Services.SonarDevices;
using QuaraTix.Services.SonarStatus;
using QuaraTix.Services.SubApps;
using QuaraTix.Services.Users;
using Shell.StandIns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WindowsAudio.StandIns;
using QuaraTix.Api;
using QuaraTix.Api.Models;
using QuaraTix.Database;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Executable
{
    /// <summary>
    /// Holds the container and shutdown service in static fields because the event handlers and
    /// startup steps are static and run after Main has set them.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The container, built with the web server, so every step after StartWebServer resolves
        /// from the one the API uses.
        /// </summary>
        private static IServiceProvider _container;

        /// <summary>
        /// Made before the container exists, so the ProcessExit and Ctrl+C handlers can reach it
        /// from the start.
        /// </summary>
        private static IShutdownStackService _shutdownService;

        /// <summary>
        /// Keys of the tag dictionary passed to CreateLogger in ConfigureLogging; APPLICATION_NAME
        /// below is the value given for the AppName tag.
        /// </summary>
        private const string ENGINE_GUID_TAG_NAME = "Engine GUID";
        private const string ENGINE_VERSION_TAG_NAME = "Engine Version";
        private const string APPLICATION_NAME_TAG_NAME = "AppName";
        private const string APPLICATION_NAME = "Sonar";

        private static void Main(string[] args)
        {
            // Runs first, before any configuration or logging set-up, so parsing and formatting on
            // this thread during start-up do not depend on the system culture.
            SetThreadCultureToInvariant();

            // The registrations; the container is built from them when the web server starts.
            var services = new ServiceCollection();
            // Command-line arguments are added after environment variables, so when both give the
            // same key the command-line value wins.
            var configuration = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();

            // Returned for direct use below: the logger settings, database path, audio sample path
            // and websocket endpoint are all read from it before the container exists.
            var applicationConfigurationService = services.AddSonarApplicationConfiguration(configuration);

            var loggingConfiguration = new LoggingConfiguration();
            // Logging is set up before the shutdown stack so the stack and every later step can be
            // given the logger; the logger and its configuration are both registered as instances.
            var logger = ConfigureLogging(services, loggingConfiguration, applicationConfigurationService);
            // Assigned to the static field and a local at once: the console and process-exit
            // handlers use the field, the startup steps get the local.
            var shutdownService = _shutdownService = new ShutdownStackService(logger);
            services.AddSingleton(shutdownService);

            // Main blocks on this event after startup; in the code here, only the shutdown stack
            // entry pushed just below sets it.
            using (var quitEvent = new ManualResetEvent(false))
            {
                // Pushed before any other undo action, so with the stack unwinding in reverse
                // order Main wakes only after the later entries have run.
                shutdownService.Push("Trigger Quit Event", () =>
                {
                    quitEvent.Set();
                });

                // Attached before the mutex check and web server start, so a close signal that
                // arrives during startup also goes through the shutdown stack.
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                Console.CancelKeyPress += Console_CancelKeyPress;

                // Done while services are still being registered, so the named HTTP client and the
                // websocket client registered later can both use the returned validator.
                var certificateValidationService = TrustSteelSeriesCertificates(services, logger, applicationConfigurationService);

                // Passing true for initiallyOwned asks for ownership at creation; a named mutex is
                // shared across processes, so a second process opens the same one without owning
                // it.
                using (var mutex = new Mutex(true, Constants.Mutex.QUARATIX_MUTEX))
                {
                    // WaitOne with a zero timeout only tests ownership without blocking; a second
                    // instance logs, runs the shutdown stack and returns, since it does not own
                    // the mutex it would release.
                    if (!mutex.WaitOne(TimeSpan.Zero))
                    {
                        logger.Fatal("Another instance of SteelSeriesQuaraTix.exe is already running");

                        shutdownService.Shutdown(ShutdownReason.AnotherProcessIsRunning);
                        return;
                    }

                    // The mapper and database factory are registered as instances here, so
                    // services resolved after this point share them. Of 004's mapper set-up only
                    // the application maps have their types still in the build.
                    var mapper = new MapperConfiguration(cfg =>
                    {
                        // Ignoring Configs leaves the entity's Configs member untouched when an
                        // Application is mapped onto it; the reverse map below copies every member
                        // with a matching name.
                        cfg.CreateMap<Application, Database.Entities.Application>()
                           .ForMember(x => x.Configs, opt => opt.Ignore());
                        cfg.CreateMap<Database.Entities.Application, Application>();
                    }).CreateMapper();
                    services.AddSingleton(mapper);

                    // The database file name from the constants is joined to the configured
                    // folder, so the database path is decided before the container is built.
                    var databasePath = Path.Combine(applicationConfigurationService.DatabasePath,
                        Constants.Database.DATABASE_NAME);
                    // A factory lambda, so the DbContextFactory is only made on first resolve,
                    // with the container's provider; the path and logger are captured now.
                    services.AddSingleton<IDbContextFactory>(sp => new DbContextFactory(databasePath, sp, logger));
                    services.AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>();

                    // Built on first resolve, so IFileSystem can come from the conventions scan
                    // that runs later; the sample folder is read from the configuration service.
                    services.AddSingleton<IAudioSampleProvider>(sp =>
                        new AudioSampleProvider(sp.GetRequiredService<IFileSystem>(), applicationConfigurationService.AudioSamplePath));

                    // The conventions keep what is already registered, so the stand-ins of the
                    // operating system take the place of the Windows implementations.
                    if (!System.OperatingSystem.IsWindows())
                    {
                        RegisterOperatingSystemStandIns(services);
                    }

                    BootstrapAssemblyLoadingForDI(services);

                    // These run after the conventions scan and add explicit registrations for
                    // classes whose constructors need values the container cannot supply by
                    // itself.
                    RegisterRedirectionEngineRedirections(services);
                    RegisterServicesSkippedByConventions(services, applicationConfigurationService, logger, certificateValidationService);

                    // From here on the container is fixed: anything added to services after this
                    // call is not seen by _container.
                    var webServer = StartWebServer(services, logger, shutdownService);

                    // Order matters: HTTP clients must exist before registering with GG, and the
                    // GG websocket must be connected before any step that calls RegisterEvent on
                    // IGGWebSocketService.
                    var initialOperations = new Queue<Action>();
                    // Each entry is a closure over logger, shutdownService, webServer or
                    // loggingConfiguration; nothing runs until the loop below.
                    initialOperations.Enqueue(() => RegisterHttpClients(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterWithGG(webServer, shutdownService));
                    initialOperations.Enqueue(() => StartGGHealthCheckService(shutdownService));
                    initialOperations.Enqueue(() => ConnectToGGWebSocket(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForGGLocalizationEvents(shutdownService));
                    initialOperations.Enqueue(() => RegisterOverlaysToGG(logger));
                    initialOperations.Enqueue(() => ConfigureFallbackService(shutdownService));
                    initialOperations.Enqueue(() => RegisterEventActionHandlerService(logger, shutdownService));
                    initialOperations.Enqueue(() => StartAudioDeviceAnalyticService(shutdownService));
                    initialOperations.Enqueue(() => StartAudioSessionService(shutdownService));
                    initialOperations.Enqueue(() => StartVadUsageMonitoringService(shutdownService));
                    initialOperations.Enqueue(() => StartSonarDeviceMonitoring(shutdownService));
                    // This step only pushes an undo action, so at shutdown it runs before the
                    // monitoring undo pushed just before it.
                    initialOperations.Enqueue(() => ConfigureVADService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureOnboardingService(logger, shutdownService));
                    // The logging configuration itself is passed, not the logger, so the user id
                    // on it can be changed when the user logs in or out.
                    initialOperations.Enqueue(() => StartUserService(loggingConfiguration, shutdownService, logger));
                    initialOperations.Enqueue(() => InitializeConfigsInAGS(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForSubAppDisableMessage(shutdownService));
                    initialOperations.Enqueue(() => RegisterForChatMixEvents(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForAudioDeviceMetadataEvents(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForEngineEvents(shutdownService));
                    initialOperations.Enqueue(() => RegisterForGGShutdownEvent(shutdownService));
                    initialOperations.Enqueue(() => SendAppReadyMessageToGG(shutdownService));
                    initialOperations.Enqueue(() => StartHeartBeatService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureStatusService(shutdownService));
                    initialOperations.Enqueue(() => StartStreamRedirectionErrorService(shutdownService));
                    
                    // Enumerating the queue visits the steps in the order they were enqueued
                    // without removing them.
                    foreach (var action in initialOperations)
                    {
                        // Checked before each step, so once a step or a signal has started a
                        // shutdown no later step runs; the steps that already ran have their undo
                        // actions on the stack.
                        if (shutdownService.IsShuttingDown())
                        {
                            break;
                        }
                        action.Invoke();
                    }

                    // Logged even when the loop stopped early because a shutdown had begun.
                    logger.Information("Sonar start complete");

                    // Blocks the main thread until the shutdown stack sets the quit event.
                    quitEvent.WaitOne();

                    // Reached only after the quit event is set, so the mutex is held for the whole
                    // time the process is serving.
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Read once, by ConfigureLogging, when the logger is made. bool.TryParse accepts true or
        /// false in any letter case, so "TRUE" gives Debug. "1", an empty value or an unset
        /// variable (null) fails the parse, leaves isDebugLogging false and gives Information.
        /// </summary>
        private static LogEventLevel LogEventLevel
        {
            get
            {
                bool.TryParse(Environment.GetEnvironmentVariable(Constants.Environment.IS_DEBUG_LOGGING_ENABLED),
                    out var isDebugLogging);

                return isDebugLogging ? LogEventLevel.Debug : LogEventLevel.Information;
            }
        }

        private static void StartAudioDeviceAnalyticService(IShutdownStackService shutdownService)
        {
            // The matching Unregister is pushed only after Register returns, so a Register that
            // throws leaves nothing on the stack to undo.
            var trackingService = _container.GetRequiredService<IAudioDeviceStatusService>();
            trackingService.Register();

            shutdownService.Push("Device notification tracking service", () =>
            {
                trackingService.Unregister();
            });
        }

        private static void StartAudioSessionService(IShutdownStackService shutdownService)
        {
            var audioSessionService = _container.GetRequiredService<IAudioSessionService>();
            audioSessionService.Register();

            // A method group is pushed here, which has the same effect as wrapping Unregister in a
            // lambda as the other steps do.
            shutdownService.Push("Audio session service", audioSessionService.Unregister);
        }
        
        private static void StartVadUsageMonitoringService(IShutdownStackService shutdownService)
        {
            var vadUsageMonitoringService = _container.GetRequiredService<ISonarDeviceUsageMonitoringService>();
            vadUsageMonitoringService.Start();
            
            shutdownService.Push("VAD usage monitoring service", () =>
            {
                vadUsageMonitoringService.Stop();
            });
        }

        /// <summary>
        /// The monitoring service watches device events from its construction on.
        /// </summary>
        private static void StartSonarDeviceMonitoring(IShutdownStackService shutdownService)
        {
            // The device service is registered before the monitoring service is resolved, so
            // device registration is in place when monitoring starts at construction.
            var sonarDeviceService = _container.GetRequiredService<ISonarDeviceService>();
            sonarDeviceService.Register();
            var sonarDeviceMonitoringService = _container.GetRequiredService<ISonarDeviceMonitoringService>();

            shutdownService.Push("VAD monitoring service", () =>
            {
                // Teardown runs in reverse of setup: monitoring stops before the device service
                // unregisters.
                sonarDeviceMonitoringService.Shutdown();
                sonarDeviceService.Unregister();
            });
        }

        private static void ConfigureVADService(IShutdownStackService shutdownService)
        {
            var vadService = _container.GetRequiredService<ISonarDeviceService>();
            // Nothing starts here; at shutdown this entry disables every device through the
            // service.
            shutdownService.Push("VAD Service", vadService.DisableAllDevices);
        }

        private static void ConfigureOnboardingService(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // Any exception, not only a known type, ends startup here, unlike the steps that
                // filter their exceptions.
                _container.GetRequiredService<IOnboardingService>().Initialize();
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Failed to initialize onboarding service. Exiting.");
                // Called without the second argument that the other failing steps pass.
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToOnboardingService);
            }
        }

        private static ILogger ConfigureLogging(IServiceCollection services, ILoggingConfiguration logging,
            IApplicationConfigurationService applicationConfigurationService)
        {
            // The same configuration instance is later changed by StartUserService when the user
            // logs in or out.
            services.AddSingleton(logging);

            // LogEventLevel is evaluated once here, so changing the environment variable later has
            // no effect on this logger.
            var logger = logging.CreateLogger(LogEventLevel,
                applicationConfigurationService.Environment,
                applicationConfigurationService.Version, applicationConfigurationService.IsTimeAnalysisEnabled,
                new Dictionary<string, string>()
                {
                    { ENGINE_GUID_TAG_NAME, applicationConfigurationService.EngineGuid },
                    { ENGINE_VERSION_TAG_NAME, applicationConfigurationService.Version },
                    { APPLICATION_NAME_TAG_NAME, APPLICATION_NAME }
                });
            // Registered as an instance and also returned, so Main can log before the container
            // exists.
            services.AddSingleton(logger);
            return logger;
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Also raised when Main returns after an orderly shutdown, which then does nothing.
            _shutdownService.Shutdown(ShutdownReason.ConsoleCloseSignal);
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Setting Cancel keeps the process alive after Ctrl+C, so the shutdown stack runs and
            // Main returns through the quit event instead of the process ending at once.
            e.Cancel = true;
            _shutdownService.Shutdown(ShutdownReason.ConsoleCloseSignal);
        }

        private static WebServer StartWebServer(IServiceCollection services, ILogger logger, IShutdownStackService shutdownService)
        {
            // Builds the host and container from the collection; a null WebServerInstance means no
            // port could be bound.
            var webServer = Startup.StartServer(services);

            if (webServer.WebServerInstance == null)
            {
                logger.Fatal("Failed to bind to a port for web server. Exiting.");
                // _container is left unset in this branch.
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToGGWebServer);
            }
            else
            {
                // WebServerInstance is held loosely typed on WebServer, so it is cast to reach the
                // container and the host lifetime.
                var app = (WebApplication)webServer.WebServerInstance;
                _container = app.Services;
                // The host traps SIGTERM and Ctrl+C itself and only stops; its stop starts the
                // orderly shutdown, off the host's own thread.
                app.Lifetime.ApplicationStopping.Register(() =>
                    Task.Run(() => shutdownService.Shutdown(ShutdownReason.ConsoleCloseSignal)));
            }

            // have the web server disposal inside a queue to allow other disposals to happen befor killing the api
            // so that other channels are able to be used for api calls if needed
            shutdownService.Push(
                "Web Server",
                () =>
                {
                    logger.Debug("Shutting down the web server");
                    webServer.WebServerInstance.Dispose();
                });

            // The address on this object is what RegisterWithGG later sends to GG.
            return webServer;
        }

        private static void ConnectToGGWebSocket(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // A malformed endpoint throws UriFormatException when the client registered in
                // RegisterServicesSkippedByConventions is made, which is handled below like a
                // failed connection.
                var ggWebSocket = _container.GetRequiredService<IWebSocketClient>();
                var ggWebSocketService = _container.GetRequiredService<IGGWebSocketService>();
                // A connect failure of type WebSocketConnectionException is caught below; any
                // other exception type passes through.
                ggWebSocketService.Connect();

                shutdownService.Push("GG WebSocket", () =>
                {
                    // Disconnect runs before the client is disposed, and the dispose happens only
                    // if the client's type implements IDisposable.
                    ggWebSocketService.Disconnect();
                    (ggWebSocket as IDisposable)?.Dispose();
                });
            }
            catch (Exception e) when(e is UriFormatException || e is WebSocketConnectionException)
            {
                logger.Error(e, "There was an error connecting to the GG websocket");
                // No undo is pushed when connecting fails, since the undo entry is pushed only
                // after Connect returns.
                shutdownService.Shutdown(ShutdownReason.FailsToConnectToGGWebSocketClient, true);
            }
        }

        private static void RegisterForGGLocalizationEvents(IShutdownStackService shutdownService)
        {
            var localizationService = _container.GetRequiredService<IGGLocalizationService>();
            // Relies on the websocket connected by the previous step, since registering listens
            // for GG events over it.
            localizationService.Register();

            shutdownService.Push("GG localization events", localizationService.Unregister);
        }

        /// <summary>
        /// A failure is only logged: the overlays then stay unknown to GG.
        /// </summary>
        private static void RegisterOverlaysToGG(ILogger logger)
        {
            // .Result blocks the main thread until the task finishes; a faulted task throws
            // AggregateException from here.
            if (!_container.GetRequiredService<IOverlaysService>().RegisterOverlaysToGG().Result)
            {
                logger.Error("The overlays could not be registered with GG");
            }
        }

        private static void RegisterHttpClients(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                var registerHttpClientsService = _container.GetRequiredService<IRegisterHttpClientsService>();
                // Only a UriFormatException is caught; other exceptions from registering leave
                // this method.
                registerHttpClientsService.RegisterHttpClients();

                shutdownService.Push("HTTP Clients", () =>
                {
                    registerHttpClientsService.UnRegisterHttpClients();
                });
            }
            catch (UriFormatException e)
            {
                logger.Error(e, "There was an error registering the GG HTTP client");
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToGGHTTPClients, true);
            }
        }

        private static void RegisterWithGG(WebServer webServer, IShutdownStackService shutdownService)
        {
            var applicationRegistrationService = _container.GetRequiredService<IApplicationRegistrationService>();

            // Sends the address of the web server started earlier; the step blocks on .Result
            // until GG answers.
            var registrationResponse =
                applicationRegistrationService.RegisterWebServerWithGG(webServer.WebServerAddress);

            // ReSharper disable once PossibleNullReferenceException
            if (!registrationResponse.Result)
            {
                // No undo is pushed for the registration itself, whether it succeeded or not.
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToGGWebServer, true);
            }
        }

        private static void StartUserService(ILoggingConfiguration loggingConfiguration,
            IShutdownStackService shutdownService, ILogger logger)
        {
            try
            {
                var userService = _container.GetRequiredService<IUserService>();

                // Local functions give stable delegates, so the -= in the undo actions removes
                // exactly the handlers that were added.
                void OnLoggedIn(object sender, UserEventArgs e)
                {
                    loggingConfiguration.UserUuid = e.Uuid;
                }

                void OnLoggedOut(object sender, UserEventArgs e)
                {
                    // Logging out resets the user id to the anonymous value from the logging
                    // constants.
                    loggingConfiguration.UserUuid = Logging.Constants.Configuration.AnonymousUserUuid;
                }

                userService.LoggedIn += OnLoggedIn;
                // Each subscription pushes its own undo right after it is added, so if a later
                // line throws, the earlier subscription is still removed at shutdown.
                shutdownService.Push("GG user logged in notifications", () =>
                {
                    userService.LoggedIn -= OnLoggedIn;
                });
                userService.LoggedOut += OnLoggedOut;
                shutdownService.Push("GG user logged out notifications", () =>
                {
                    userService.LoggedOut -= OnLoggedOut;
                });
             }
            catch (Exception e)
            {
                logger.Error(e, "There was an error starting the user service");
                shutdownService.Shutdown(ShutdownReason.FailsToStartUserService, true);
            }
        }

        /// <summary>
        /// The certificate validation (GG's own certificate, given in GG_CERT_TEXT, is trusted)
        /// applies to every HTTPS request made through the named HTTP client and to the GG
        /// websocket.
        /// </summary>
        private static ICertificateValidationService TrustSteelSeriesCertificates(IServiceCollection services,
            ILogger logger, IApplicationConfigurationService applicationConfigurationService)
        {
            // The returned validator is used twice: for the HTTP client handler below and for the
            // websocket client.
            var certificateValidationService = services.AddRegisterServerCertificateService(logger, applicationConfigurationService);

            // The factory calls this lambda whenever it makes a new primary handler, so every
            // handler it makes for the named client gets the same validation callback.
            services.AddHttpClient(Services.Constants.HttpClients.SonarHttpClientName)
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = certificateValidationService.IsValidServerCertificate
                });

            return certificateValidationService;
        }

        private static void StartGGHealthCheckService(IShutdownStackService shutdownService)
        {
            var ggMonitoringService = _container.GetRequiredService<IGGMonitoringService>();

            // The token goes to the task, and the source is kept for the undo action that cancels
            // it.
            var cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;
            // LongRunning asks the scheduler for a dedicated thread rather than a thread-pool
            // thread; called from Main outside any task, TaskScheduler.Current is the default
            // scheduler.
            Task.Factory.StartNew(() => { ggMonitoringService.MonitorGGHealth(cancelToken); }, cancelToken,
                TaskCreationOptions.LongRunning, TaskScheduler.Current);

            shutdownService.Push("GG Monitoring Service", () =>
            {
                // Cancel signals the monitor through its token; the task is not awaited, so the
                // undo action returns without waiting for the monitor to stop.
                cancelTokenSource.Cancel();
                cancelTokenSource.Dispose();
            });
        }

        private static void InitializeConfigsInAGS(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // Upgrading runs first, so InitializeSelectedConfigsInAGS works on the upgraded
                // configs; an exception from either call ends startup.
                _container.GetRequiredService<IConfigsService>().UpgradeConfigs();
                _container.GetRequiredService<IAudioSettingApplicationService>().InitializeSelectedConfigsInAGS();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error initializing the configs in AGS");
                shutdownService.Shutdown(ShutdownReason.FailsToInitializeAGSBasicControl, true);
            }
        }

        /// <summary>
        /// Registers what the conventions scan finds in the assemblies the program references;
        /// it runs after the registrations above, since it keeps what is already registered and
        /// takes only outside interfaces that are.
        /// </summary>
        private static void BootstrapAssemblyLoadingForDI(IServiceCollection services)
        {
            services.AddSonarByConventions();
        }

        /// <summary>
        /// The Windows audio layer, shell and version call, which other systems lack.
        /// </summary>
        private static void RegisterOperatingSystemStandIns(IServiceCollection services)
        {
            services.AddSingleton<IAudioDevicesInteropService, AudioDevicesStandIn>();
            services.AddSingleton<IAudioSettingsInteropService, AudioSettingsStandIn>();
            services.AddSingleton<IAudioStreamProcessingInteropService, AudioStreamProcessingStandIn>();
            services.AddSingleton<IAudioDeviceRoutingInteropService, AudioDeviceRoutingStandIn>();
            services.AddSingleton<IPowrProfService, PowrProfStandIn>();
            services.AddSingleton<IMMDeviceEnumerator, MMDeviceEnumeratorStandIn>();
            services.AddSingleton<INtDllProxy, NtDllStandIn>();
            services.AddSingleton<IOperatingSystem, OperatingSystemStandIn>();
        }

        /// <summary>
        /// Classes whose constructors take values besides services, which the conventions scan
        /// leaves out.
        /// </summary>
        private static void RegisterServicesSkippedByConventions(IServiceCollection services,
            IApplicationConfigurationService applicationConfigurationService, ILogger logger,
            ICertificateValidationService certificateValidationService)
        {
            // Made on first use, in ConnectToGGWebSocket; GG's self-signed certificate is trusted
            // as for HTTP.
            services.AddSingleton<IWebSocketClient>(_ => new WebSocketClient(
                new Uri(applicationConfigurationService.GGWebSocketEndpoint), logger,
                certificateValidationService.IsValidServerCertificate));

            // DefaultMinSessionDuration is the extra constructor value passed alongside the
            // services the container supplies.
            services.AddSingletonFromActivator<ISonarDeviceUsageMonitoringService, SonarDeviceUsageMonitoringService>(
                SonarDeviceUsageMonitoringService.DefaultMinSessionDuration);

            // One settings set per virtual audio device; the two chat devices take capture configs
            // (their config types derive from BaseCaptureConfig), the others render configs.
            services.AddSingleton<IVadConfigSettings>(sp => sp.CreateInstance<RenderConfigSettings>(VirtualAudioDevice.Game));
            // With the Game line above, these are five registrations of one interface: resolving
            // IEnumerable<IVadConfigSettings> returns all five in this order, while resolving a
            // single IVadConfigSettings gives the last one, Aux.
            services.AddSingleton<IVadConfigSettings>(sp => sp.CreateInstance<CaptureConfigSettings>(VirtualAudioDevice.ChatRender));
            services.AddSingleton<IVadConfigSettings>(sp => sp.CreateInstance<CaptureConfigSettings>(VirtualAudioDevice.ChatCapture));
            services.AddSingleton<IVadConfigSettings>(sp => sp.CreateInstance<RenderConfigSettings>(VirtualAudioDevice.Media));
            services.AddSingleton<IVadConfigSettings>(sp => sp.CreateInstance<RenderConfigSettings>(VirtualAudioDevice.Aux));

            services.AddSingleton<IFeatureWatcherCompound>(sp => sp.CreateInstance<FeatureWatcherCompound>());
            services.AddSingleton<IMicRecorder>(sp => sp.CreateInstance<MicRecorder>());
        }

        /// <summary>
        /// One registration per RedirectionId; the redirection engine takes them all. Game, Media
        /// and Aux use ApoRedirection, the others LibraryRedirection.
        /// </summary>
        private static void RegisterRedirectionEngineRedirections(IServiceCollection services)
        {
            // Seven registrations of IRedirection in this order; a consumer of
            // IEnumerable<IRedirection> receives them in this order, and resolving a single
            // IRedirection gives the last, Aux.
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<ApoRedirection>(RedirectionId.Game));
            // The extra boolean is true for Chat, Mic and MicPlayer and false only for MicCopy.
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<LibraryRedirection>(RedirectionId.Chat, true));
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<LibraryRedirection>(RedirectionId.Mic, true));
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<LibraryRedirection>(RedirectionId.MicPlayer, true));
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<LibraryRedirection>(RedirectionId.MicCopy, false));
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<ApoRedirection>(RedirectionId.Media));
            services.AddSingleton<IRedirection>(sp => sp.CreateInstance<ApoRedirection>(RedirectionId.Aux));
        }

        /// <summary>
        /// Sets both cultures on the calling thread, which is the main thread at the start of Main,
        /// so for example a decimal is written as 1.5 rather than 1,5 whatever the machine's
        /// culture.
        /// </summary>
        private static void SetThreadCultureToInvariant()
        {
            // These cultures are intentionally invariant.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        private static void RegisterForGGShutdownEvent(IShutdownStackService shutdownService)
        {
            // Relies on the websocket connected earlier; when GG sends its shutdown event, the
            // whole shutdown stack is started from the callback.
            _container.GetRequiredService<IGGWebSocketService>()
                .RegisterEvent(Constants.Events.EVENT_SHUTDOWN,
                    () =>
                    {
                        shutdownService.Shutdown(ShutdownReason.ChatMixServiceExiting);
                    });
        }

        private static void RegisterForSubAppDisableMessage(IShutdownStackService shutdownService)
        {
            // A payload of the wrong shape is logged by the websocket service and otherwise
            // ignored, so it cannot stop the process.
            _container.GetRequiredService<IGGWebSocketService>()
                .RegisterEvent<SubAppDisableResponse>(Constants.Events.EVENT_SUB_APP_DISABLE, (subAppDisableResponse) =>
                    {
                        // Null-conditional access turns a null response or null name into null,
                        // and null == true is false, so only a matching name shuts down.
                        // InvariantCulture comparison is case-sensitive, so a name differing only
                        // in case does not match.
                        if (subAppDisableResponse?.SubAppName?.Equals(Models.Constants.SubApplication.AppName,
                            StringComparison.InvariantCulture) == true)
                            shutdownService.Shutdown(ShutdownReason.DisabledActionReceived);
                    });
        }

        private static void SendAppReadyMessageToGG(IShutdownStackService shutdownService)
        {
            var applicationRegistrationService = _container.GetRequiredService<IApplicationRegistrationService>();
            // Sent after all the registration steps above, so GG gets the ready message only once
            // the event handlers are in place; a false result ends startup.
            if (!applicationRegistrationService.SendGGAppReady().Result)
            {
                shutdownService.Shutdown(ShutdownReason.FailsToSendAppIsReadyToGG, true);
            }
        }

        private static void StartHeartBeatService(IShutdownStackService shutdownService)
        {
            var heartBeatService = _container.GetRequiredService<IHeartbeatService>();
            // The undo action disposes the heartbeat service rather than calling a stop method.
            heartBeatService.Start();

            shutdownService.Push("Sonar heart beat service", () => { heartBeatService.Dispose(); });
        }

        private static void RegisterForChatMixEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // No undo is pushed for the chat mix registration; any exception ends startup.
                _container.GetRequiredService<IChatMixEventsService>().Register();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error registering for chatmix events from GG");
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToChatMixService, true);
            }
        }

        private static void RegisterEventActionHandlerService(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                var eventsActionsService = _container.GetRequiredService<IEventActionHandlerService>();
                eventsActionsService.Register();
                shutdownService.Push("ActionsEventsHandlers Service", () => { eventsActionsService.Unregister(); });
            }
            catch (Exception e)
            {
                // Like RegisterOverlaysToGG, a failure here is only logged and startup goes on; no
                // undo action is pushed in that case.
                logger.Error(e, "Registering for keyboard shortcut events from GG fails");
            }
        }

        private static void RegisterForAudioDeviceMetadataEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // Any exception ends startup, and no undo action is pushed for this registration.
                _container.GetRequiredService<IDeviceMetadataService>().Register();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error starting the audio device metadata service");
                shutdownService.Shutdown(ShutdownReason.FailsToRegisterToEngineCommunicationService, true);
            }
        }

        /// <summary>
        /// The audio engine's HTTP client is registered now if the engine is up, else when GG says
        /// it is ready; each time, the engine gets the device data, actions and status.
        /// </summary>
        private static void RegisterForEngineEvents(IShutdownStackService shutdownService)
        {
            // Resolved now so the undo action below can call its Unregister at shutdown.
            var engineCommunicationService = _container.GetRequiredService<IEngineCommunicationService>();
            var subAppReadyService = _container.GetRequiredService<ISubAppReadyService>();
            subAppReadyService.Register();

            shutdownService.Push("Engine events", () =>
            {
                // Sub-app readiness is unregistered before the engine client, the reverse of the
                // order in which they come up.
                subAppReadyService.Unregister();
                engineCommunicationService.Unregister();
            });
        }

        private static void StartStreamRedirectionErrorService(IShutdownStackService shutdownService)
        {
            var streamRedirectionErrorService = _container.GetRequiredService<IClassicRedirectionErrorService>();
            streamRedirectionErrorService.Register();

            shutdownService.Push("Stream redirection error service", () =>
            {
                streamRedirectionErrorService.UnRegister();
            });
        }

        private static void ConfigureFallbackService(IShutdownStackService shutdownService)
        {
            // Only the disposal at shutdown is set up here; resolving the service now is what
            // creates it.
            var service = _container.GetRequiredService<IFallbackService>();
            shutdownService.Push("Fallback service", () =>
            {
                service.Dispose();
            });
        }

        private static void ConfigureStatusService(IShutdownStackService shutdownService)
        {
            var statusService = _container.GetRequiredService<IStatusService>();

            // Enabled before the first SendStatus, so the first status sent carries the enabled
            // state; event monitoring starts after that.
            statusService.IsEnabled = true;
            statusService.SendStatus();
            statusService.StartEventMonitoring();

            shutdownService.Push("Status service", () =>
            {
                // Teardown in reverse: monitoring stops first, then a last status goes out with
                // IsEnabled false.
                statusService.StopEventMonitoring();
                statusService.IsEnabled = false;
                statusService.SendStatus();
            });
        }
    }
}
