/*
 * Starts the background process: it loads assemblies and registers them with the Unity container,
 * configures logging, and uses a named mutex to detect a second instance. It then registers shared
 * instances, starts the web server and runs an ordered queue of startup steps that connect to GG,
 * hook up services and register for events. Most steps that start something push a named undo
 * action onto the IShutdownStackService, and steps that detect a failure call Shutdown, after
 * which the remaining steps are skipped. The main thread then blocks on a ManualResetEvent that
 * only the first action pushed onto the shutdown stack sets. Ctrl+C, process exit and GG messages
 * all lead into the same Shutdown call.
 */
using AutoMapper;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using QuaraTix.Api;
using QuaraTix.Api.Models;
using QuaraTix.Database;
using QuaraTix.Executable.Unity;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.Events.SubApps;
using QuaraTix.Models.Events.User;
using QuaraTix.Models.Exceptions;
using QuaraTix.Models.Shutdown;
using QuaraTix.Services;
using QuaraTix.Services.AudioSampleProvider;
using QuaraTix.Services.AutoMapper;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Services;
using QuaraTix.Services.Sockets.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Constants = QuaraTix.Models.Constants;

namespace QuaraTix.Executable
{
    internal static class Program
    {
        /// <summary>
        /// Built once when the class is first used, before Main runs. Every method here resolves
        /// from and registers into this one container, so instances registered in earlier steps are
        /// visible to later ones.
        /// </summary>
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();
        private const string ENGINE_GUID_TAG_NAME = "Engine GUID";
        private const string ENGINE_VERSION_TAG_NAME = "Engine Version";
        private const string APPLICATION_NAME_TAG_NAME = "AppName";
        private const string APPLICATION_NAME = "Sonar";

        /// <summary>
        /// Reads the level name from the environment variable and falls back to Debug when the
        /// variable is unset or does not parse. An unset variable becomes an empty string, which
        /// TryParse rejects. Parsing is case-sensitive, so "warning" yields Debug while a member
        /// named "Warning" would match; a numeric string such as "2" also parses.
        /// </summary>
        private static LogEventLevel LogEventLevel
        {
            get
            {
                if(!Enum.TryParse(Environment.GetEnvironmentVariable(Constants.Environment.QUARATIX_LOG_LEVEL) ?? string.Empty, out LogEventLevel logLevel))
                    return LogEventLevel.Debug;

                return logLevel;
            }
        }

        private static void Main()
        {
            SetThreadCultureToInvariant();

            // Must run before the first Resolve, because the container's type registrations come
            // from the assemblies registered here.
            BootstrapAssemblyLoadingForDI();

            IApplicationConfigurationService applicationConfigurationService = _container.Resolve<IApplicationConfigurationService>();

            // Logging is configured before ILogger is resolved below, so the logger is obtained
            // only after the level, environment, version and tags have been applied.
            ConfigureLogging(applicationConfigurationService);

            ILoggingConfiguration loggingConfiguration = _container.Resolve<ILoggingConfiguration>();
            ILogger logger = _container.Resolve<ILogger>();
            IShutdownStackService shutdownService = _container.Resolve<IShutdownStackService>();

            using(ManualResetEvent quitEvent = new ManualResetEvent(false))
            {
                // The quit event is the only thing that releases the WaitOne at the end of Main.
                // Pushing its Set onto the shutdown stack ties the end of Main to the shutdown
                // sequence running this action.
                shutdownService.Push("Trigger Quit Event", () => { quitEvent.Set(); });

                // Both handlers resolve IShutdownStackService from the container and call
                // Shutdown, so process exit and Ctrl+C follow the same path as internal failures.
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                Console.CancelKeyPress += Console_CancelKeyPress;

                // Hooked in before the web server, HTTP clients and websocket are created.
                TrustSteelSeriesCertificates();

                // Requests initial ownership of the named mutex. If no other process holds it,
                // this thread owns it and the zero-timeout WaitOne returns true at once. If
                // another instance holds it, WaitOne returns false without waiting.
                using(Mutex mutex = new Mutex(true, Constants.Mutex.QUARATIX_MUTEX))
                {
                    bool ownsMutex = mutex.WaitOne(TimeSpan.Zero);
                    if(!ownsMutex)
                    {
                        logger.Fatal("Another instance of SteelSeriesQuaraTix.exe is already running");
                        // Shutdown is requested but execution continues. The mapper, database
                        // factory, audio samples and web server below are still set up; only the
                        // step loop checks IsShuttingDown.
                        shutdownService.Shutdown(ShutdownReasons.DUPLICATE_INSTANCE, false);
                    }

                    // The mapper, database scope factory and audio samples are registered as
                    // instances, so every later resolve in the steps receives these same objects.
                    IMapper mapper = _container.Resolve<IAutoMapperConfigurationService>().Initialize();

                    _container.RegisterInstance(mapper);

                    string databasePath = Path.Combine(applicationConfigurationService.DatabasePath, Constants.Database.DATABASE_NAME);

                    _container.RegisterInstance<IDbContextScopeFactory>(new DbContextScopeFactory(new DbContextFactory(databasePath)));

                    ISamplesProvider samplesProvider = _container.Resolve<ISamplesProvider>();

                    _container.RegisterInstance<IAudioSamples>(new AudioSamples(logger, samplesProvider, applicationConfigurationService.AudioSamplePath));

                    WebServer webServer = StartWebServer(logger, shutdownService);
                    // Steps run in this order. For example, IWebSocketClient is registered in
                    // ConnectToGGWebSocket before RegisterForSubAppDisableMessage and
                    // RegisterForGGShutdownEvent resolve IGGWebSocketService. Likewise, the
                    // chatmix interfaces are registered before RegisterForChatMixEvents runs.
                    Queue<Action> stepQueue = new Queue<Action>();
                    stepQueue.Enqueue(() =>
                                        {
                                            RegisterHttpClients(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            RegisterWithGG(webServer, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            StartGGHealthCheckService(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            ConnectToGGWebSocket(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            RegisterChatmixServices(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            StartAudioDeviceAnalyticService(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            ConfigureAudioInitializationService(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            ConfigureOnboardingService(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            StartUserService(loggingConfiguration, shutdownService, logger);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            InitializeConfigsInAGS();
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            RegisterForSubAppDisableMessage(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            RegisterForChatMixEvents(logger, shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                    {
                        RegisterForAudioDeviceMetadataEvents(logger, shutdownService);
                    });
                    stepQueue.Enqueue( () =>
                                        {
                                            RegisterForGGShutdownEvent(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            SendAppReadyMessageToGG(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            StartHeartBeatService(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            ConfigureStatusService(shutdownService);
                                        });
                    stepQueue.Enqueue( () =>
                                        {
                                            StartStreamRedirectionErrorService(shutdownService);
                                        });

                    // foreach walks the queue in insertion order without dequeuing. IsShuttingDown
                    // is checked before each step, so once shutdown starts (from a step, Ctrl+C,
                    // process exit or a GG message) no further steps run. For example, if
                    // RegisterWithGG fails, the health check, the websocket and every later step
                    // are skipped.
                    foreach( var step in stepQueue )
                    {
                        if(shutdownService.IsShuttingDown())
                        {
                            break;
                        }
                        step();
                    }

                    // Blocks the main thread until the quit event's shutdown action sets it.
                    quitEvent.WaitOne();

                    // Releasing a mutex this thread does not own throws, so release happens only
                    // when the earlier check acquired it.
                    if(ownsMutex)
                        mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Registration and its undo are paired: the pushed action calls Unregister during
        /// shutdown.
        /// </summary>
        private static void StartAudioDeviceAnalyticService(IShutdownStackService shutdownService)
        {
            IAudioDeviceStatusService trackingService = _container.Resolve<IAudioDeviceStatusService>();
            trackingService.Register();

            shutdownService.Push("Device notification tracking service", () =>
            {
                trackingService.Unregister();
            });
        }

        /// <summary>
        /// Does nothing at startup except resolve the service. Its only effect is the shutdown
        /// action that calls DisableVads.
        /// </summary>
        private static void ConfigureAudioInitializationService(IShutdownStackService shutdownService)
        {
            IAudioInitializationService audioDeviceInfoService = _container.Resolve<IAudioInitializationService>();
            shutdownService.Push("Audio Init Service", () => audioDeviceInfoService.DisableVads());
        }

        /// <summary>
        /// Any exception from Initialize is treated as fatal and requests shutdown with
        /// ONBOARDING_ERROR, which stops the remaining steps.
        /// </summary>
        private static void ConfigureOnboardingService(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                _container.Resolve<IOnboardingService>().Initialize();
            }
            catch(Exception e)
            {
                logger.Fatal(e, "Failed to initialize onboarding service. Exiting.");
                shutdownService.Shutdown(ShutdownReasons.ONBOARDING_ERROR, false);
            }
        }

        /// <summary>
        /// Registers the resolved ILoggingConfiguration as an instance. Main's later resolve and
        /// StartUserService therefore share this object, and the UserUuid changes made there land
        /// on it.
        /// </summary>
        private static void ConfigureLogging(IApplicationConfigurationService applicationConfigurationService)
        {
            ILoggingConfiguration loggingConfiguration = _container.Resolve<ILoggingConfiguration>();
            _container.RegisterInstance(loggingConfiguration);

            // Three tags are passed along with the level from the LogEventLevel property: the
            // engine GUID and version from configuration, and the fixed application name.
            Dictionary<string, string> tagsToApend = new Dictionary<string, string>()
                                                        {
                                                                {ENGINE_GUID_TAG_NAME, applicationConfigurationService.EngineGuid},
                                                                {ENGINE_VERSION_TAG_NAME, applicationConfigurationService.Version},
                                                                {APPLICATION_NAME_TAG_NAME, APPLICATION_NAME},
                                                        };

            loggingConfiguration.ConfigureLogging(LogEventLevel, applicationConfigurationService.Environment,
                                                    applicationConfigurationService.Version, tagsToApend);
        }

        /// <summary>
        /// Runs while the process is exiting, when the container may already be unusable. Only a
        /// resolution failure is swallowed.
        /// </summary>
        private static void CurrentDomain_ProcessExit(object sender, System.EventArgs e)
        {
            try
            {
                IShutdownStackService shutdownService = _container.Resolve<IShutdownStackService>();
                shutdownService.Shutdown(ShutdownReasons.TERMINATE, false);
            }
            catch(global::Unity.ResolutionFailedException)
            {
                // Container is disposed, it's too late to shut down.
            }
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Setting Cancel keeps the process from terminating on Ctrl+C. This lets the shutdown
            // stack run its actions and set the quit event that lets Main return.
            e.Cancel = true;
            IShutdownStackService shutdownService = _container.Resolve<IShutdownStackService>();
            shutdownService.Shutdown(ShutdownReasons.SIGNAL, false);
        }

        /// <summary>
        /// A null WebServerInstance means no port could be bound. Shutdown is requested, yet the
        /// dispose action is still pushed and the server is still returned to Main.
        /// </summary>
        private static WebServer StartWebServer(ILogger logger, IShutdownStackService shutdownService)
        {
            WebServer webServer = QuaraTix.Api.Startup.StartServer();
            if(webServer.WebServerInstance == null)
            {
                logger.Fatal("Failed to bind to a port for web server. Exiting.");
                shutdownService.Shutdown(ShutdownReasons.WEBSERVER_ERROR, false);
            }

            shutdownService.Push("Web Server", () =>
            {
                logger.Information("Shutting down the web server");
                webServer.WebServerInstance.Dispose();
            });
            return webServer;
        }

        /// <summary>
        /// Only UriFormatException (from a malformed endpoint setting) and
        /// WebSocketConnectionException are caught. Any other exception leaves this method.
        /// </summary>
        private static void ConnectToGGWebSocket(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                IApplicationConfigurationService configurationService = _container.Resolve<IApplicationConfigurationService>();
                Uri socketEndpoint = new Uri(configurationService.GGWebSocketEndpoint);
                WebSocketClient ggWebSocket = new WebSocketClient(socketEndpoint, logger);

                _container.RegisterInstance<IWebSocketClient>(ggWebSocket);

                IGGWebSocketService ggWebSocketService = _container.Resolve<IGGWebSocketService>();
                ggWebSocketService.ConnectToSocket();

                // On shutdown the socket is disconnected through the service before the client
                // object is disposed.
                shutdownService.Push("GG WebSocket", () =>
                {
                    ggWebSocketService.DisconnectSocket();
                    ggWebSocket.Dispose();
                });
            }
            catch(Exception e)
                when(e is UriFormatException || e is WebSocketConnectionException)
            {
                logger.Error(e, "There was an error connecting to the GG websocket");
                shutdownService.Shutdown(ShutdownReasons.WEBSOCKET_ERROR);
            }
        }

        /// <summary>
        /// Only UriFormatException is handled; it is logged and turned into a GG_REGISTRATION
        /// shutdown. The undo action is pushed only after registration succeeds.
        /// </summary>
        private static void RegisterHttpClients(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                IRegisterHttpClientsService registerHttpClientsService = _container.Resolve<IRegisterHttpClientsService>();
                registerHttpClientsService.RegisterHttpClients();

                shutdownService.Push("HTTP Clients", () =>
                {
                    registerHttpClientsService.UnRegisterHttpClients();
                });
            }
            catch(UriFormatException ex)
            {
                logger.Error(ex, "There was an error registering the GG HTTP client");
                shutdownService.Shutdown(ShutdownReasons.GG_REGISTRATION);
            }
        }

        /// <summary>
        /// Blocks on Result until the registration task completes, and a false result requests
        /// shutdown with GG_REGISTRATION. An exception inside the task surfaces from Result as an
        /// AggregateException and is not caught here.
        /// </summary>
        private static void RegisterWithGG(WebServer webServer, IShutdownStackService shutdownService)
        {
            IApplicationRegistrationService applicationRegistrationService = _container.Resolve<IApplicationRegistrationService>();
            Task<bool> registerWithGGTask = applicationRegistrationService.RegisterWebServerWithGG(webServer.WebServerAddress);

            if(!registerWithGGTask.Result)
            {
                shutdownService.Shutdown(ShutdownReasons.GG_REGISTRATION);
            }
        }

        /// <summary>
        /// The handlers are kept in locals so the shutdown actions can remove the exact delegates
        /// that were added; removing a separately written lambda would leave the subscription in
        /// place.
        /// </summary>
        private static void StartUserService(ILoggingConfiguration loggingConfiguration, IShutdownStackService shutdownService, ILogger logger)
        {
            try
            {
                IUserNotificationService userService = _container.Resolve<IUserNotificationService>();

                EventHandler<UserEventArgs> loggedInHandler = (sender, e) =>
                                        {
                                            // A login stamps the user's Uuid onto the logging
                                            // configuration, and a logout resets it to the
                                            // anonymous UUID constant.
                                            loggingConfiguration.UserUuid = e.Uuid;
                                        };
                userService.LoggedIn += loggedInHandler;
                shutdownService.Push("GG user logged in notifications", () =>
                {
                    userService.LoggedIn -= loggedInHandler;
                });

                EventHandler<UserEventArgs> loggedOutHandler = (sender, e) =>
                                            {
                                                loggingConfiguration.UserUuid = QuaraTix.Logging.Constants.Configuration.ANONYMOUS_USER_UUID;
                                            };
                userService.LoggedOut += loggedOutHandler;
                shutdownService.Push("GG user logged out notifications", () =>
                {
                    userService.LoggedOut -= loggedOutHandler;
                });
            }
            catch(Exception e)
            {
                logger.Error(e, "There was an error starting the user service");
                shutdownService.Shutdown(ShutdownReasons.USER_SERVICE_ERROR);
            }
        }

        /// <summary>
        /// Adds the service's RegisterCallback to the process-wide
        /// ServicePointManager.ServerCertificateValidationCallback. It then takes part in
        /// certificate checks for connections that go through ServicePointManager. It runs before
        /// the web server, HTTP clients and websocket are created, and it is never removed.
        /// </summary>
        private static void TrustSteelSeriesCertificates()
        {
            IRegisterServerCertificateValidationService registerServerCertificateValidationService = _container.Resolve<IRegisterServerCertificateValidationService>();
            ServicePointManager.ServerCertificateValidationCallback += registerServerCertificateValidationService.RegisterCallback;
        }

        /// <summary>
        /// The health monitor runs on a LongRunning task, which hints that it should get a
        /// dedicated thread instead of a pool thread. The same token is given to StartNew, so
        /// cancelling before the task starts prevents it from running, and to MonitorGGHealth so it
        /// can stop later.
        /// </summary>
        private static void StartGGHealthCheckService(IShutdownStackService shutdownService)
        {
            IGGMonitoringService ggMonitoringService = _container.Resolve<IGGMonitoringService>();
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelTokenSource.Token;
            Task.Factory.StartNew(
                    () => ggMonitoringService.MonitorGGHealth(cancelToken),
                    cancelToken,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Current);
            // Shutdown cancels the token and disposes the source; the task itself is not awaited.
            shutdownService.Push("GG Monitoring Service", () =>
            {
                cancelTokenSource.Cancel();
                cancelTokenSource.Dispose();
            });
        }

        /// <summary>
        /// Upgrades stored configs before initializing the selected ones. No shutdown action is
        /// pushed, and exceptions are not caught here.
        /// </summary>
        private static void InitializeConfigsInAGS()
        {
            IConfigsService configData = _container.Resolve<IConfigsService>();
            configData.UpgradeConfigs();
            configData.InitializeSelectedConfigsInAGS();
        }

        private static void BootstrapAssemblyLoadingForDI()
        {
            // By default, referenced assemblies will NOT be loaded unless there's a static reference in this assembly or
            // they are manually loaded via Assembly.Load or similar. This is an extremely fragile mechanism that will lead to hours of
            // fun debugging to track down what went wrong if one of the assemblies is or becomes optional. To avoid this, we start in main
            // by enumerating all references against all loaded assemblies and loading them all.
            // All loaded assemblies are then registered with Unity, and an AssemblyLoad handler registers any assembly loaded later.
            List<Assembly> loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            // Goes only one level deep: direct references of assemblies already loaded are added.
            // The ToList before ForEach matters because the Where reads loadedAssemblies while
            // ForEach appends to it; without it, the list would change during enumeration and
            // throw. Example: if A is loaded and references B and C, and C is already loaded, only
            // B is loaded and appended.
            loadedAssemblies.SelectMany(x => x.GetReferencedAssemblies())
                            .Distinct()
                            .Where(y => !loadedAssemblies.Any(a => a.FullName == y.FullName))
                            .ToList()
                            .ForEach(x => loadedAssemblies.Add(AppDomain.CurrentDomain.Load(x)));

            // The AssemblyLoad handler is attached only after the batch registration. Assemblies
            // loaded by the bootstrap above are therefore registered once here and not a second
            // time by the handler.
            UnityContainerRegistration.RegisterAssemblies(loadedAssemblies);
            AppDomain.CurrentDomain.AssemblyLoad += RegisterOnAssemblyLoad;
        }

        private static void RegisterChatmixServices(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                // The one ChatMixService instance is also registered under two more interfaces, so
                // all three resolve to the same object. If the resolved IChatMixService is not a
                // ChatMixService, the InvalidCastException is caught like any other error and
                // leads to shutdown.
                var chatMixService = (ChatMixService)_container.Resolve<IChatMixService>();
                _container.RegisterInstance<IChatMixUserService>(chatMixService);
                _container.RegisterInstance<IChatMixDeviceService>(chatMixService);
            }
            catch(Exception e)
            {
                logger.Error(e, "There was an error to start chatmix service");
                shutdownService.Shutdown(ShutdownReasons.CHATMIX_REGISTRATION_ERROR);
            }
        }

        private static void RegisterOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Registers each assembly loaded after startup as it arrives, using the same name
            // filter as the initial batch.
            UnityContainerRegistration.RegisterAssemblies(new List<Assembly>() { args.LoadedAssembly });
        }

        private static void SetThreadCultureToInvariant()
        {
            // Set the current culture for this thread - this matters in some languages
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Changes only the main thread. Neither DefaultThreadCurrentCulture nor
            // DefaultThreadCurrentUICulture is set. With the invariant culture, 1.5 formats as
            // "1.5" even where the system culture would write "1,5".
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        private static void RegisterForGGShutdownEvent(IShutdownStackService shutdownService)
        {
            IGGWebSocketService ggWebSocketService = _container.Resolve<IGGWebSocketService>();
            // A GG shutdown event requests shutdown with GG_SHUTDOWN, whatever the payload.
            ggWebSocketService.RegisterEvent(Constants.Events.EVENT_SHUTDOWN, Constants.Events.APP_START_EVENT_SHUTODOWN_ID,
                (data) =>
                {
                    shutdownService.Shutdown(ShutdownReasons.GG_SHUTDOWN, false);
                });
        }

        private static void RegisterForSubAppDisableMessage(ILogger logger, IShutdownStackService shutdownService)
        {
            IGGWebSocketService ggWebSocketService = _container.Resolve<IGGWebSocketService>();
            // Registered with the same id constant as the GG shutdown event. Only JObject payloads
            // are inspected; payloads of any other type are ignored. The sub-app name must match
            // the constant exactly, including case.
            ggWebSocketService.RegisterEvent(Constants.Events.EVENT_SUB_APP_DISABLE, Constants.Events.APP_START_EVENT_SHUTODOWN_ID,
                (data) =>
                {
                    if(data is Newtonsoft.Json.Linq.JObject jobj)
                    {
                        try
                        {
                            SubAppDisableResponse disableResponse = jobj.ToObject<SubAppDisableResponse>();
                            if(disableResponse.SubAppName.Equals(Constants.SubApplication.APP_NAME, System.StringComparison.InvariantCulture))
                            {
                                shutdownService.Shutdown(ShutdownReasons.GG_DISABLE, false);
                            }
                        }
                        catch(Newtonsoft.Json.JsonSerializationException ex)
                        {
                            // Only JsonSerializationException is caught. Data of the wrong shape
                            // is logged with the raw payload, and no shutdown happens.
                            logger.Error(ex, $"Unexpected event data format: {data}");
                        }
                    }
                });
        }

        /// <summary>
        /// Runs after the GG shutdown, sub-app disable and event registrations in the queue, so
        /// those handlers are attached before readiness is announced.
        /// </summary>
        private static void SendAppReadyMessageToGG(IShutdownStackService shutdownService)
        {
            IApplicationNotificationService applicationNotificationService = _container.Resolve<IApplicationNotificationService>();
            applicationNotificationService.SendAppIsReady();
            shutdownService.Push("Application notification service", () => applicationNotificationService.Dispose());
        }

        private static void StartHeartBeatService(IShutdownStackService shutdownService)
        {
            IHeartbeatService heartBeatService = _container.Resolve<IHeartbeatService>();
            heartBeatService.Start();
            // Start is paired with Dispose on the shutdown stack.
            shutdownService.Push("Sonar heart beat service", () => heartBeatService.Dispose());
        }

        /// <summary>
        /// A registration failure is logged and shuts down with CHATMIX_REGISTRATION_ERROR, the
        /// same reason RegisterChatmixServices uses. No undo action is pushed.
        /// </summary>
        private static void RegisterForChatMixEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                IChatMixEventsService chatMixEventsService = _container.Resolve<IChatMixEventsService>();
                chatMixEventsService.Register();
            }
            catch(Exception e)
            {
                logger.Error(e, "There was an error registering for chatmix events from GG");
                shutdownService.Shutdown(ShutdownReasons.CHATMIX_REGISTRATION_ERROR);
            }
        }

        /// <summary>
        /// Like the chatmix event registration, this pushes no undo action; a failure shuts down
        /// with its own reason.
        /// </summary>
        private static void RegisterForAudioDeviceMetadataEvents(ILogger logger, IShutdownStackService shutdownService)
        {
            try
            {
                IDeviceMetadataService deviceMetadataService = _container.Resolve<IDeviceMetadataService>();
                deviceMetadataService.Register();
            }
            catch(Exception e)
            {
                logger.Error(e, "There was an error starting the audio device metadata service");
                shutdownService.Shutdown(ShutdownReasons.AUDIO_DEVICE_METADATA_REGISTRATION_ERROR);
            }
        }

        private static void StartStreamRedirectionErrorService(IShutdownStackService shutdownService)
        {
            IStreamRedirectionErrorService streamRedirectionErrorService = _container.Resolve<IStreamRedirectionErrorService>();
            streamRedirectionErrorService.Register();

            shutdownService.Push("Stream redirection error service", () => streamRedirectionErrorService.UnRegister());
        }

        /// <summary>
        /// Startup enables the notifier and sends its status before starting event monitoring. The
        /// shutdown action reverses this: it stops monitoring, disables the notifier and sends
        /// status again, so the last status sent reflects the disabled state.
        /// </summary>
        private static void ConfigureStatusService(IShutdownStackService shutdownService)
        {
            IVadGGNotifierService statusService = _container.Resolve<IVadGGNotifierService>();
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
