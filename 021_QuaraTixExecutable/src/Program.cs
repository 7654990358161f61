using AutoMapper;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using Newtonsoft.Json.Linq;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Executable.Unity;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Models.Events.User;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Shutdown;
using QuaraTix.Models.Socket;
using QuaraTix.Services;
using QuaraTix.Services.AudioSampleProvider;
using QuaraTix.Services.AutoMapper;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections.EngineRedirections;
using QuaraTix.Services.Services;
using QuaraTix.Services.Sockets.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Unity.Injection;
using QuaraTix.Api;
using QuaraTix.Api.Models;
using QuaraTix.Database;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Executable
{
    internal static class Program
    {
        /// <summary>
        /// Built in the static initializer, so the container exists before Main starts and before
        /// the ProcessExit and Ctrl+C handlers can resolve from it.
        /// </summary>
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();

        private const string ENGINE_GUID_TAG_NAME = "Engine GUID";
        private const string ENGINE_VERSION_TAG_NAME = "Engine Version";
        private const string APPLICATION_NAME_TAG_NAME = "AppName";
        private const string APPLICATION_NAME = "Sonar";

        private static void Main()
        {
            // Set first so parsing and formatting during startup do not depend on the machine's
            // regional settings; this affects only the main thread.
            SetThreadCultureToInvariant();

            // Must run before the first Resolve, since the container can only resolve types from
            // assemblies that have been registered with it.
            BootstrapAssemblyLoadingForDI();

            var applicationConfigurationService = _container.Resolve<IApplicationConfigurationService>();

            ConfigureLogging(applicationConfigurationService);

            var loggingConfiguration = _container.Resolve<ILoggingConfiguration>();
            var logger = _container.Resolve<ILogger>();
            var shutdownService = _container.Resolve<IShutdownStackService>();

            using (var quitEvent = new ManualResetEvent(false))
            {
                // Pushed before anything else so it sits at the bottom of the shutdown stack and
                // wakes Main only after all other teardown has finished.
                shutdownService.Push("Trigger Quit Event", () =>
                {
                    quitEvent.Set();
                });

                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                Console.CancelKeyPress += Console_CancelKeyPress;

                TrustSteelSeriesCertificates();

                // The named mutex keeps a single engine process per machine session; it is
                // released only after the quit event fires.
                using (var mutex = new Mutex(true, Constants.Mutex.QUARATIX_MUTEX))
                {
                    // WaitOne with a zero timeout only tests ownership without blocking; a second
                    // instance logs and starts shutdown, then falls through to the startup loop,
                    // which stops at its first IsShuttingDown check.
                    if (!mutex.WaitOne(TimeSpan.Zero))
                    {
                        logger.Fatal("Another instance of SteelSeriesQuaraTix.exe is already running");

                        shutdownService.Shutdown(ShutdownReasons.DUPLICATE_INSTANCE);
                    }

                    // The mapper and database factory are registered as instances here, so
                    // services resolved after this point share them.
                    var mapper = _container.Resolve<IAutoMapperConfigurationService>().Initialize();
                    _container.RegisterInstance(mapper);

                    // Example: a DatabasePath of C:\Data combined with the database name gives
                    // C:\Data\<name>.
                    var databasePath = Path.Combine(applicationConfigurationService.DatabasePath,
                        Constants.Database.DATABASE_NAME);
                    _container.RegisterInstance<IDbContextScopeFactory>(
                        new DbContextScopeFactory(new DbContextFactory(databasePath)));

                    var samplesProvider = _container.Resolve<ISamplesProvider>();

                    _container.RegisterInstance<IAudioSamples>(
                        new AudioSamples(logger, samplesProvider, applicationConfigurationService.AudioSamplePath));

                    // Started before the queued steps because RegisterWithGG needs its address;
                    // its teardown is pushed early so it is disposed late, keeping the API
                    // reachable while other services shut down.
                    var webServer = StartWebServer(logger, shutdownService);

                    // Order matters: HTTP clients must exist before registering with GG, the GG
                    // websocket must be connected before any step that calls RegisterEvent on
                    // IGGWebSocketService, and the chatmix and redirection casts register the same
                    // instance under several interfaces before later services resolve them.
                    var initialOperations = new Queue<Action>();
                    initialOperations.Enqueue(() => RegisterRedirectionEngineRedirections(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterHttpClients(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterWithGG(webServer, shutdownService));
                    initialOperations.Enqueue(() => StartGGHealthCheckService(shutdownService));
                    initialOperations.Enqueue(() => ConnectToGGWebSocket(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterRedirectionServices(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterVolumeService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureFallbackService(shutdownService));
                    initialOperations.Enqueue(() => RegisterChatmixServices(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterEventActionHandlerService(logger, shutdownService));
                    initialOperations.Enqueue(() => StartAudioDeviceAnalyticService(shutdownService));
                    initialOperations.Enqueue(() => StartVadUsageMonitoringService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureVADService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureOnboardingService(logger, shutdownService));
                    initialOperations.Enqueue(() => StartUserService(loggingConfiguration, shutdownService, logger));
                    initialOperations.Enqueue(InitializeConfigsInAGS);
                    initialOperations.Enqueue(() => RegisterForSubAppDisableMessage(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForChatMixEvents(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForAudioDeviceMetadataEvents(logger, shutdownService));
                    initialOperations.Enqueue(() => RegisterForGGShutdownEvent(shutdownService));
                    initialOperations.Enqueue(() => SendAppReadyMessageToGG(shutdownService));
                    initialOperations.Enqueue(() => StartHeartBeatService(shutdownService));
                    initialOperations.Enqueue(() => ConfigureStatusService(shutdownService));
                    initialOperations.Enqueue(() => StartStreamRedirectionErrorService(shutdownService));
                    
                    // The queue is walked in order and the check runs before each step, so once
                    // any step (or a hub event) triggers shutdown the remaining steps are skipped;
                    // steps already run have pushed their teardown and are undone in reverse.
                    foreach (var action in initialOperations)
                    {
                        if (shutdownService.IsShuttingDown())
                        {
                            break;
                        }
                        action.Invoke();
                    }

                    logger.Information("Sonar start complete");

                    // Blocks the main thread until the "Trigger Quit Event" teardown runs; that
                    // entry was pushed first, so it runs last, after every other service has been
                    // torn down.
                    quitEvent.WaitOne();

                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Read on each access; a missing or unparsable variable leaves the flag false, giving
        /// Information level.
        /// </summary>
        private static LogEventLevel LogEventLevel
        {
            get
            {
                // TryParse accepts "true" or "false" in any casing; anything else yields false.
                bool.TryParse(Environment.GetEnvironmentVariable(Constants.Environment.IS_DEBUG_LOGGING_ENABLED),
                    out var isDebugLogging);

                return isDebugLogging ? LogEventLevel.Debug : LogEventLevel.Information;
            }
        }

        private static void StartAudioDeviceAnalyticService(IShutdownStackService shutdownService)
        {
            var trackingService = _container.Resolve<IAudioDeviceStatusService>();
            trackingService.Register();

            shutdownService.Push("Device notification tracking service", () =>
            {
                trackingService.Unregister();
            });
        }
        
        private static void StartVadUsageMonitoringService(IShutdownStackService shutdownService)
        {
            var vadUsageMonitoringService = _container.Resolve<IVadUsageMonitoringService>();
            vadUsageMonitoringService.Start();
            
            shutdownService.Push("VAD usage monitoring service", () =>
            {
                vadUsageMonitoringService.Stop();
            });
        }

        private static void ConfigureVADService(IShutdownStackService shutdownService)
        {
            var vadService = _container.Resolve<IVADService>();
            shutdownService.Push("VAD Service", vadService.DisableAllVads);
        }

        private static void ConfigureOnboardingService(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                _container.Resolve<IOnboardingService>().Initialize();
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Failed to initialize onboarding service. Exiting.");
                shutdownService.Shutdown(ShutdownReasons.ONBOARDING_ERROR);
            }
        }

        private static void ConfigureLogging(IApplicationConfigurationService applicationConfigurationService)
        {
            var logging = _container.Resolve<ILoggingConfiguration>();
            _container.RegisterInstance(logging);

            logging.ConfigureLogging(LogEventLevel,
                applicationConfigurationService.Environment,
                applicationConfigurationService.Version, new Dictionary<string, string>()
                {
                    { ENGINE_GUID_TAG_NAME, applicationConfigurationService.EngineGuid },
                    { ENGINE_VERSION_TAG_NAME, applicationConfigurationService.Version },
                    { APPLICATION_NAME_TAG_NAME, APPLICATION_NAME }
                });
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // ProcessExit can fire after the container has already been torn down, in which case
            // resolving throws ResolutionFailedException.
            try
            {
                _container.Resolve<IShutdownStackService>().Shutdown(ShutdownReasons.TERMINATE);
            }
            catch(ResolutionFailedException)
            {
                //Catch for the situation that the shutdown has already occurred.
                //No need to explicitly handle the situation, process would be cleaned up in followup calls
            }
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Cancelling the event keeps the runtime from killing the process at once, so the
            // orderly shutdown stack runs instead.
            e.Cancel = true;
            _container.Resolve<IShutdownStackService>().Shutdown(ShutdownReasons.SIGNAL);
        }

        private static WebServer StartWebServer(ILogger logger, IShutdownStackService shutdownService)
        {
            var webServer = Startup.StartServer();

            // A null instance means no port was bound; shutdown is requested but the method still
            // pushes the disposal entry and returns.
            if (webServer.WebServerInstance == null)
            {
                logger.Fatal("Failed to bind to a port for web server. Exiting.");
                shutdownService.Shutdown(ShutdownReasons.WEBSERVER_ERROR);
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

            return webServer;
        }

        private static void ConnectToGGWebSocket(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // A malformed endpoint throws UriFormatException, which is handled below like a
                // failed connection.
                var uri = new Uri(_container.Resolve<IApplicationConfigurationService>().GGWebSocketEndpoint);

                var ggWebSocket = new WebSocketClient(uri, logger);
                // Registered before resolving IGGWebSocketService so that service receives this
                // client instance.
                _container.RegisterInstance<IWebSocketClient>(ggWebSocket);
                var ggWebSocketService = _container.Resolve<IGGWebSocketService>();
                ggWebSocketService.Connect();

                shutdownService.Push("GG WebSocket", () =>
                {
                    // Disconnect runs before the client is disposed, since it still needs the open
                    // socket.
                    ggWebSocketService.Disconnect();
                    ggWebSocket.Dispose();
                });
            }
            catch (Exception e) when(e is UriFormatException || e is WebSocketConnectionException)
            {
                logger.Error(e, "There was an error connecting to the GG websocket");
                shutdownService.Shutdown(ShutdownReasons.WEBSOCKET_ERROR, true);
            }
        }

        private static void RegisterHttpClients(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                var registerHttpClientsService = _container.Resolve<IRegisterHttpClientsService>();
                registerHttpClientsService.RegisterHttpClients();

                shutdownService.Push("HTTP Clients", () =>
                {
                    registerHttpClientsService.UnRegisterHttpClients();
                });
            }
            catch (UriFormatException e)
            {
                logger.Error(e, "There was an error registering the GG HTTP client");
                shutdownService.Shutdown(ShutdownReasons.GG_REGISTRATION, true);
            }
        }

        private static void RegisterWithGG(WebServer webServer, IShutdownStackService shutdownService)
        {
            var applicationRegistrationService = _container.Resolve<IApplicationRegistrationService>();

            var registrationResponse =
                applicationRegistrationService.RegisterWebServerWithGG(webServer.WebServerAddress);

            // ReSharper disable once PossibleNullReferenceException
            if (!registrationResponse.Result)
            {
                shutdownService.Shutdown(ShutdownReasons.GG_REGISTRATION, true);
            }
        }

        private static void StartUserService(ILoggingConfiguration loggingConfiguration,
            IShutdownStackService shutdownService, ILogger logger)
        {
            try
            {
                var userService = _container.Resolve<IUserNotificationService>();

                // Local functions are used so the same delegate instances can be unsubscribed in
                // the teardown actions.
                void OnLoggedIn(object sender, UserEventArgs e)
                {
                    loggingConfiguration.UserUuid = e.Uuid;
                }

                void OnLoggedOut(object sender, UserEventArgs e)
                {
                    loggingConfiguration.UserUuid = Logging.Constants.Configuration.ANONYMOUS_USER_UUID;
                }

                userService.LoggedIn += OnLoggedIn;
                // Each subscription pushes its own teardown right away, so a failure between them
                // only undoes what was actually subscribed.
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
                shutdownService.Shutdown(ShutdownReasons.USER_SERVICE_ERROR, true);
            }
        }

        private static void TrustSteelSeriesCertificates()
        {
            // Adds to, rather than replaces, any callback already on ServicePointManager; it
            // applies to every HTTPS request made through the process.
            ServicePointManager.ServerCertificateValidationCallback +=
                _container.Resolve<IRegisterServerCertificateValidationService>().RegisterCallback;
        }

        private static void StartGGHealthCheckService(IShutdownStackService shutdownService)
        {
            var ggMonitoringService = _container.Resolve<IGGMonitoringService>();

            // The token source is cancelled and disposed only at shutdown; the long-running
            // monitor must observe the token to exit.
            var cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;
            // LongRunning gives the monitor its own thread instead of tying up a thread-pool
            // worker for the life of the process.
            Task.Factory.StartNew(() => { ggMonitoringService.MonitorGGHealth(cancelToken); }, cancelToken,
                TaskCreationOptions.LongRunning, TaskScheduler.Current);

            shutdownService.Push("GG Monitoring Service", () =>
            {
                cancelTokenSource.Cancel();
                cancelTokenSource.Dispose();
            });
        }

        /// <summary>
        /// Configs are upgraded before the selected ones are initialized, so initialization always
        /// sees the upgraded format; nothing is pushed for teardown.
        /// </summary>
        private static void InitializeConfigsInAGS()
        {
            var configService = _container.Resolve<IConfigsService>();
            configService.UpgradeConfigs();
            configService.InitializeSelectedConfigsInAGS();
        }

        /// <summary>
        /// Loads every assembly referenced by an already loaded one (one level deep) and registers
        /// all of them; assemblies loaded later are registered through the AssemblyLoad handler.
        /// </summary>
        private static void BootstrapAssemblyLoadingForDI()
        {
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();

            // Distinct plus the FullName check keeps an assembly from being loaded and registered
            // twice.
            loadedAssemblies.SelectMany(x => x.GetReferencedAssemblies())
                .Distinct().Where(y => loadedAssemblies.Any(a => a.FullName == y.FullName) == false).ToList()
                .ForEach(x => { loadedAssemblies.Add(AppDomain.CurrentDomain.Load(x)); });

            UnityContainerRegistration.RegisterAssemblies(loadedAssemblies);

            AppDomain.CurrentDomain.AssemblyLoad += RegisterOnAssemblyLoad;
        }

        private static void RegisterChatmixServices(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // The cast requires IChatMixService to resolve to ChatMixService; that one object
                // is then registered under the user and device interfaces so all three share
                // state.
                var chatmixService = (ChatMixService)_container.Resolve<IChatMixService>();
                _container.RegisterInstance<IChatMixUserService>(chatmixService);
                _container.RegisterInstance<IChatMixDeviceService>(chatmixService);
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error to start chatmix service");
                shutdownService.Shutdown(ShutdownReasons.CHATMIX_REGISTRATION_ERROR, true);
            }
        }

        private static void RegisterRedirectionEngineRedirections(ILogger logger,
            IShutdownStackService shutdownService)
        {
            try
            {
                // Each registration is named by its RedirectionId so the redirection kinds can be
                // resolved separately; Game, Media and Aux use ApoRedirection, the others
                // LibraryRedirection.
                _container.RegisterType<IRedirection, ApoRedirection>(RedirectionId.Game.ToString(),
                    new InjectionConstructor(RedirectionId.Game, typeof(IAudioRepository)));
                _container.RegisterType<IRedirection, LibraryRedirection>(RedirectionId.Chat.ToString(),
                    new InjectionConstructor(RedirectionId.Chat, true, typeof(IAudioStreamProcessingInteropService)));
                _container.RegisterType<IRedirection, LibraryRedirection>(RedirectionId.Mic.ToString(),
                    new InjectionConstructor(RedirectionId.Mic, true,
                        typeof(IAudioStreamProcessingInteropService)));
                _container.RegisterType<IRedirection, LibraryRedirection>(RedirectionId.MicPlayer.ToString(),
                    new InjectionConstructor(RedirectionId.MicPlayer, true,
                        typeof(IAudioStreamProcessingInteropService)));
                _container.RegisterType<IRedirection, LibraryRedirection>(RedirectionId.MicCopy.ToString(),
                    new InjectionConstructor(RedirectionId.MicCopy, false,
                        typeof(IAudioStreamProcessingInteropService)));
                _container.RegisterType<IRedirection, LibraryRedirection>(RedirectionId.StreamingCopy.ToString(),
                    new InjectionConstructor(RedirectionId.StreamingCopy, false,
                        typeof(IAudioStreamProcessingInteropService)));
                _container.RegisterType<IRedirection, ApoRedirection>(RedirectionId.Media.ToString(),
                    new InjectionConstructor(RedirectionId.Media, typeof(IAudioRepository)));
                _container.RegisterType<IRedirection, ApoRedirection>(RedirectionId.Aux.ToString(),
                    new InjectionConstructor(RedirectionId.Aux, typeof(IAudioRepository)));
            }
            catch (Exception e)
            {
                logger.Error(e, "Could not register engine redirections");
                shutdownService.Shutdown(ShutdownReasons.REDIRECTION_REGISTRATION_ERROR, true);
            }
        }

        private static void RegisterRedirectionServices(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // Same pattern as chatmix: one RedirectionService instance backs both the classic
                // and stream interfaces.
                var redirectionService = (RedirectionService)_container.Resolve<IRedirectionService>();
                _container.RegisterInstance<IClassicRedirectionService>(redirectionService);
                _container.RegisterInstance<IStreamRedirectionService>(redirectionService);
            }
            catch (Exception e)
            {
                logger.Error(e, "Could not register redirection services");
                shutdownService.Shutdown(ShutdownReasons.REDIRECTION_REGISTRATION_ERROR, true);
            }
        }

        private static void RegisterVolumeService(IShutdownStackService shutdownService)
        {
            var volumeService = _container.Resolve<IVolumeService>();
            shutdownService.Push("volume service shutdown", () =>
            {
                volumeService.Unregister();
            });
        }

        private static void RegisterOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            var assemblies = new List<Assembly>
            {
                args.LoadedAssembly
            };

            UnityContainerRegistration.RegisterAssemblies(assemblies);
        }

        private static void SetThreadCultureToInvariant()
        {
            // These cultures are intentionally invariant.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        private static void RegisterForGGShutdownEvent(IShutdownStackService shutdownService)
        {
            _container.Resolve<IGGWebSocketService>()
                .RegisterEvent(Constants.Events.EVENT_SHUTDOWN, Constants.Events.APP_START_EVENT_SHUTODOWN_ID,
                    (data) =>
                    {
                        shutdownService.Shutdown(ShutdownReasons.GG_SHUTDOWN);
                    });
        }

        private static void RegisterForSubAppDisableMessage(ILogger logger, IShutdownStackService shutdownService)
        {
            _container.Resolve<IGGWebSocketService>()
                .RegisterEvent(Constants.Events.EVENT_SUB_APP_DISABLE,
                    Constants.Events.APP_START_EVENT_SHUTODOWN_ID, (data) =>
                    {
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        if (data is JObject jsonData)
                        {
                            try
                            {
                                var subAppDisableResponse = jsonData.ToObject<SubAppDisableResponse>();
                                if (subAppDisableResponse.SubAppName.Equals(Models.Constants.SubApplication.APP_NAME,
                                    StringComparison.InvariantCulture))
                                    shutdownService.Shutdown(ShutdownReasons.GG_DISABLE);
                            }
                            catch (Newtonsoft.Json.JsonSerializationException e)
                            {
                                // A payload of the wrong shape is logged and otherwise ignored, so
                                // it cannot stop the process.
                                logger.Error(e, $"Unexpected event data format: {data}");
                            }
                        }
                    });
        }

        private static void SendAppReadyMessageToGG(IShutdownStackService shutdownService)
        {
            var applicationNotificationService = _container.Resolve<IApplicationNotificationService>();
            // Sent near the end of startup, after all event subscriptions are in place.
            applicationNotificationService.SendAppIsReady();

            shutdownService.Push("Application notification service", () => { applicationNotificationService.Dispose(); });
        }

        private static void StartHeartBeatService(IShutdownStackService shutdownService)
        {
            var heartBeatService = _container.Resolve<IHeartbeatService>();
            heartBeatService.Start();

            shutdownService.Push("Sonar heart beat service", () => { heartBeatService.Dispose(); });
        }

        private static void RegisterForChatMixEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                _container.Resolve<IChatMixEventsService>().Register();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error registering for chatmix events from GG");
                shutdownService.Shutdown(ShutdownReasons.CHATMIX_REGISTRATION_ERROR, true);
            }
        }

        private static void RegisterEventActionHandlerService(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                var eventsActionsService = _container.Resolve<IEventActionHandlerService>();
                eventsActionsService.Register();
                shutdownService.Push("ActionsEventsHandlers Service", () => { eventsActionsService.Unregister(); });
            }
            catch (Exception e)
            {
                // Unlike the other registration steps, a failure here is only logged and startup
                // continues.
                logger.Error(e, "Registering for keyboard shortcut events from GG fails");
            }
        }

        private static void RegisterForAudioDeviceMetadataEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                _container.Resolve<IDeviceMetadataService>().Register();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error starting the audio device metadata service");
                shutdownService.Shutdown(ShutdownReasons.AUDIO_DEVICE_METADATA_REGISTRATION_ERROR, true);
            }
        }

        private static void StartStreamRedirectionErrorService(IShutdownStackService shutdownService)
        {
            var streamRedirectionErrorService = _container.Resolve<IStreamRedirectionErrorService>();
            streamRedirectionErrorService.Register();

            shutdownService.Push("Stream redirection error service", () =>
            {
                streamRedirectionErrorService.UnRegister();
            });
        }

        private static void ConfigureFallbackService(IShutdownStackService shutdownService)
        {
            var service = _container.Resolve<IFallbackService>();
            shutdownService.Push("Fallback service", () =>
            {
                service.StopMonitoring();
            });
        }

        private static void ConfigureStatusService(IShutdownStackService shutdownService)
        {
            var statusService = _container.Resolve<IVadGGNotifierService>();

            // Enabled and sent before monitoring starts so the hub gets an initial status;
            // teardown reverses this and reports the disabled state.
            statusService.IsEnabled = true;
            statusService.SendStatus();
            statusService.StartEventMonitoring();

            shutdownService.Push("Status service", () =>
            {
                statusService.StopEventMonitoring();
                statusService.IsEnabled = false;
                statusService.SendStatus();
            });
        }
    }
}
