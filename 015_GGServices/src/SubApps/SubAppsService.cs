/*
 * Keeps the catalog of sub-apps loaded from the repository, one SubApp per name, and drives their
 * processes through IProcessManagerService. Changes to a SubApp are made under lock(_knownSubApps)
 * and written back to the dictionary. The process manager's events feed state back: a start marks
 * the sub-app running, and an end resets it. A non-zero exit is restarted up to three times, and
 * the application shuts down when OLD_GG runs out of retries. RegisterSubApp and SetSubAppReady
 * take in a sub-app's addresses. Once OLD_GG is ready with an HTTPS address and certificate, the
 * proxy starts and the auto-start sub-apps are launched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using GG.Interop.Services;
using GG.Models;
using GG.Models.AnalyticsEvents;
using GG.Models.Eventing;
using GG.Models.Exceptions;
using GG.Models.Logger;
using GG.Models.SubApps;
using GG.Models.WebSocket.Events;
using GG.Services.Analytics;
using GG.Services.ApplicationConfiguration;
using GG.Services.CoreProps;
using GG.Services.EventManager;
using GG.Services.GGProxy;
using GG.Services.HttpClients;
using GG.Services.Shutdown;
using GG.Services.Socket.Server;
using GG.Services.SubApps.ProcessManager;
using GG.Logging.Loggers;
using MapsterMapper;
using SteelSeries.GG.Logging;

namespace GG.Services.SubApps
{
    public class SubAppsService : ISubAppsService
    {
        private readonly ISubAppsRepository _subAppsRepository;
        private readonly IProcessManagerService _processManagerService;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly IGGProxyService _ggProxyService;
        private readonly IEventManagerService _eventManagerService;
        private readonly ISubAppLogger _subAppLogger;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly ICorePropsService _corePropsService;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IShutdownStackService _shutdownService;
        private readonly IOldGGStateSetter _oldGGStateSetter;
        /// <summary>
        /// Sub-app name to its current state. Each change is written back under
        /// lock(_knownSubApps).
        /// </summary>
        private readonly ConcurrentDictionary<string, SubApp> _knownSubApps = new();
        /// <summary>
        /// Console color for each sub-app's output lines. ProcessOutputs drops the output of a name
        /// that has no entry here.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConsoleColors> _subAppColor = new();
        private static readonly ReadOnlyCollection<ConsoleColors> s_subAppColors
            = new(new ConsoleColors[] {
                ConsoleColors.Blue,
                ConsoleColors.Cyan,
                ConsoleColors.Yellow,
                ConsoleColors.Magenta,
                ConsoleColors.White
            });
        /// <summary>
        /// Count of colors handed out so far, shared by the constructor and CreateSubApp.
        /// </summary>
        private int _subAppColorIndex;
        /// <summary>
        /// With 3, a sub-app that keeps failing runs through its first start (try #0) and retries
        /// #1 to #3 before ProcessEnded gives up.
        /// </summary>
        private static readonly int s_maxStartRetryCount = 3;

        /// <summary>
        /// Registers ShutdownSubApplications on the shutdown stack with a 10 s timeout. It also
        /// subscribes to the process events before any sub-app can be started through this service.
        /// </summary>
        public SubAppsService(ISubAppsRepository subAppsRepository
                            , IProcessManagerService processManagerService
                            , IApplicationConfigurationService applicationConfigurationService, IGGProxyService ggProxyService
                            , IEventManagerService eventManagerService, ISubAppLogger subAppLogger
                            , IShutdownStackService shutdownStackService
                            , IMapper mapper, ILogger logger
                            , ICorePropsService corePropsService
                            , IHttpClientRepository httpClientRepository
                            , IAnalyticsService analyticsService
                            , IShutdownStackService shutdownService
                            , IOldGGStateSetter oldGGStateSetter)
        {
            _subAppsRepository = subAppsRepository ?? throw new ArgumentNullException(nameof(subAppsRepository));
            _processManagerService = processManagerService ?? throw new ArgumentNullException(nameof(processManagerService));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            _ggProxyService = ggProxyService ?? throw new ArgumentNullException(nameof(ggProxyService));
            _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
            _subAppLogger = subAppLogger ?? throw new ArgumentNullException(nameof(subAppLogger));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));

            ArgumentNullException.ThrowIfNull(shutdownStackService);

            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _corePropsService = corePropsService ?? throw new ArgumentNullException(nameof(corePropsService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _shutdownService = shutdownService ?? throw new ArgumentNullException(nameof(shutdownService));
            _oldGGStateSetter = oldGGStateSetter ?? throw new ArgumentNullException(nameof(oldGGStateSetter));

            shutdownStackService.PushWithTimeout(nameof(SubAppsService), TimeSpan.FromSeconds(10), ShutdownSubApplications);

            _processManagerService.ProcessStarted += ProcessStarted;
            _processManagerService.ProcessEnded += ProcessEnded;
            _processManagerService.ProcessOutputs += ProcessOutputs;

            // Loaded in name order so that colors follow the names: the first name gets Blue, the
            // fifth White and the sixth Blue again. Browser-view sub-apps start with metadata that
            // holds only the offline frontend address.
            foreach (var subApp in _subAppsRepository.GetSubApps().OrderBy(s => s.Name))
            {
                var mappedSubApp = _mapper.Map<SubApp>(subApp);

                if (mappedSubApp.IsBrowserViewSupported)
                {
                    mappedSubApp.Metadata = new SubAppMetadata();
                    mappedSubApp.Metadata.OfflineFrontendAddress = BuildOfflineFrontendAddress(mappedSubApp.Name);
                }

                _knownSubApps[subApp.Name] = mappedSubApp;
                AssignSubAppColor(mappedSubApp.Name);
            }
        }

        private void AssignSubAppColor(string name)
        {
            // Interlocked.Increment returns the new count, so the first call uses index 0. For
            // example, the seventh call gives (7 - 1) % 5 = 1, which is Cyan.
            var localIndex = Interlocked.Increment(ref _subAppColorIndex);
            _subAppColor[name] = s_subAppColors[(localIndex - 1) % (s_subAppColors.Count)];
        }

        public IEnumerable<SubApp> GetSubApps()
        {
            // Returns the dictionary's values as they are at the call, without taking the lock.
            return _knownSubApps.Values;
        }

        public SubApp GetSubApp(string name)
        {
            if (!_knownSubApps.TryGetValue(name, out SubApp subApp))
            {
                throw new ArgumentException("unknown subApp " + name);
            }

            return subApp;
        }

        /// <summary>
        /// Starts OLD_GG with the given arguments unless it is already marked running; HostProcess
        /// also ignores a name it already hosts.
        /// </summary>
        public void AutoStartOldGG(string[] oldGGArgs = null)
        {
            var oldGG = GetSubApp(Constants.SubApps.OLD_GG);
            if (!oldGG.IsRunning)
            {
                _processManagerService.HostProcess(oldGG, oldGGArgs, 0);
            }
        }

        /// <summary>
        /// Runs when OLD_GG becomes ready. Starts each sub-app that is auto-start, enabled and not
        /// yet running, always as a first try.
        /// </summary>
        private void AutoStartSubApplications()
        {
            foreach (var subApp in GetSubApps())
            {
                if (subApp.AutoStart && subApp.IsEnabled && !subApp.IsRunning)
                {
                    _processManagerService.HostProcess(subApp, null, 0);
                }
            }
        }

        /// <summary>
        /// Run from the shutdown stack, blocking on each step in turn. First the shutdown message
        /// goes to service connections and the other processes are stopped (3 s grace each, then
        /// killed). Then OLD_GG, if ready, is asked to exit over HTTP. Last, OLD_GG itself is
        /// stopped with a 5 s grace period before a kill.
        /// </summary>
        private void ShutdownSubApplications()
        {
            _logger.Debug("Shutting down subapps");

            _eventManagerService.SendMessage(ShutdownMessage.Build(),
                ConnectionGroup.Service, default);

            _processManagerService.ShutdownProcesses().Wait();

            if (_knownSubApps.TryGetValue(Constants.SubApps.OLD_GG, out SubApp value) && value.IsReady)
            {
                try
                {
                    // The relative shutdown URI resolves against the client registered for OLD_GG.
                    // If Resolve returns null the request is skipped, and any failure of the
                    // request is swallowed so the stop below still runs.
                    _httpClientRepository.Resolve(Constants.SubApps.OLD_GG)?.PostAsync(new Uri(Constants.OldGGEndpoints.SHUTDOWN_URI, UriKind.Relative), null).Wait();
                }
                catch { /* Ignored */ }
            }

            _processManagerService.ShutdownOldGGProcess()
                .Wait();

            _logger.Debug("Shutdown subapps complete");
        }

        /// <summary>
        /// Resets the run state and drops the registered addresses and certificate, keeping only
        /// the offline frontend address for browser-view sub-apps. Callers that already hold the
        /// lock re-enter it, because Monitor locks are reentrant for the owning thread.
        /// </summary>
        private SubApp MarkSubAppNotRunning(string name)
        {
            lock (_knownSubApps)
            {
                var subApp = GetSubApp(name);
                subApp.IsRunning = false;
                subApp.IsReady = false;
                subApp.Metadata = new SubAppMetadata() { OfflineFrontendAddress = subApp.IsBrowserViewSupported ? BuildOfflineFrontendAddress(subApp.Name) : null };
                subApp.SecretMetadata = new SubAppSecretMetadata();
                _knownSubApps[name] = subApp;

                if (name == Constants.SubApps.OLD_GG)
                {
                    _oldGGStateSetter.SetOldGGRunning(false);
                }

                return subApp;
            }
        }

        /// <summary>
        /// Throws for an unknown or running sub-app. Otherwise it persists IsEnabled and starts the
        /// process while still holding the lock; ProcessStarted is raised on this thread during
        /// HostProcess and re-enters the same lock.
        /// </summary>
        public void EnableSubApp(string name, string[] additionalArgs = null)
        {
            lock (_knownSubApps)
            {
                var subApp = GetSubApp(name);
                if (subApp.IsRunning)
                {
                    throw new SubAppException("subApp " + name + " is already running");
                }

                subApp.IsEnabled = true;
                var dbModel = _mapper.Map<Database.Entities.SubApp>(subApp);
                _subAppsRepository.UpdateSubApp(dbModel);

                _knownSubApps[name] = subApp;
                _logger.Debug("subApp " + name + " enabled");
                _processManagerService.HostProcess(subApp, additionalArgs, 0);
            }
        }

        public void DisableSubApp(string name)
        {
            // ENGINE and OLD_GG cannot be disabled; the call is logged and ignored.
            if (name == Constants.SubApps.ENGINE || name == Constants.SubApps.OLD_GG)
            {
                _logger.Debug("cannot disable " + name + " subApp");
                return;
            }

            lock (_knownSubApps)
            {
                // The state is reset and the disabled flag is persisted before the process is
                // stopped.
                var subApp = MarkSubAppNotRunning(name);
                subApp.IsEnabled = false;
                var dbModel = _mapper.Map<Database.Entities.SubApp>(subApp);
                _subAppsRepository.UpdateSubApp(dbModel);

                _knownSubApps[name] = subApp;
            }
            _logger.Debug("subApp " + name + " disabled");
            _eventManagerService.SendMessage(SubAppDisableMessage.Build(name), ConnectionGroup.All, default);

            // Not awaited. Zero grace means an immediate kill, and this method returns before the
            // process has ended. Stop marks the process as stopping, so its end raises no
            // ProcessEnded.
            _processManagerService.ShutdownProcess(name);

            _analyticsService.Track(new SubAppDisableEvent(name));
        }

        public bool IsSubAppRunning(string name)
        {
            return GetSubApp(name).IsRunning;
        }

        /// <summary>
        /// Throws for an unknown name. For OLD_GG, the proxy starts and the auto-start sub-apps
        /// launch only when an HTTPS address and a certificate were registered first, as the
        /// info-file poll does. Without them, OLD_GG is marked ready but nothing else starts. The
        /// ready message is broadcast whenever metadata exists.
        /// </summary>
        public void SetSubAppReady(string name)
        {
            lock (_knownSubApps)
            {
                if (!_knownSubApps.TryGetValue(name, out SubApp subApp))
                {
                    throw new ArgumentException("unknown subApp " + name);
                }

                subApp.IsReady = true;
                _knownSubApps[name] = subApp;

                _logger.Debug("subApp " + name + " ready");

                if (subApp.Name == Constants.SubApps.OLD_GG)
                {
                    if (!string.IsNullOrEmpty(subApp.Metadata?.EncryptedWebServerAddress))
                    {
                        if (!string.IsNullOrEmpty(subApp.SecretMetadata?.EncryptedWebServerAddressCertText))
                        {
                            _ggProxyService.StartProxy(subApp.Metadata.EncryptedWebServerAddress, subApp.SecretMetadata.EncryptedWebServerAddressCertText);

                            AutoStartSubApplications();
                        }
                    }
                }

                if (subApp.Metadata != null)
                    _eventManagerService.SendMessage(SubAppReadyMessage.Build(subApp.Name, subApp.Metadata),
                        ConnectionGroup.All, default);
            }
        }
        /// <summary>
        /// Escapes '%' to %25, '[' to %5B and ']' to %5D before building the file URL, so these
        /// characters in an install path stay literal instead of being read as escape sequences or
        /// URI syntax. '%' is replaced first; otherwise the '%' of %5B and %5D would be escaped a
        /// second time.
        /// </summary>
        private static string FilePathToFileUrl(string path)
        {
            var uri = new UriBuilder("file", string.Empty)
            {
                Path = path.Replace("%", $"%{(int)'%':X2}")
                    .Replace("[", $"%{(int)'[':X2}")
                    .Replace("]", $"%{(int)']':X2}")
            };

            return uri.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Example: install path C:\App and sub-app engine give the file URL of
        /// C:\App\apps\engine\frontend\offline\index.html.
        /// </summary>
        private string BuildOfflineFrontendAddress(string subAppName) => FilePathToFileUrl(Path.Combine(_applicationConfigurationService.InstallPath, "apps", subAppName, "frontend", "offline", "index.html"));

        /// <summary>
        /// Throws for an unknown name. The caller's metadata object is changed and then stored: a
        /// browser-view sub-app always gets the offline address, which also serves as the online
        /// address when none was given. OLD_GG's plain address goes to UpdateGameSenseAddress and
        /// ENGINE's encrypted address to UpdateEngineEncryptedAddress; each case only logs an error
        /// when its address is empty. The HTTP clients are registered before the metadata is
        /// stored.
        /// </summary>
        public void RegisterSubApp(string name, SubAppMetadata metadata, SubAppSecretMetadata secretMetadata)
        {
            lock (_knownSubApps)
            {
                if (!_knownSubApps.TryGetValue(name, out var subApp))
                {
                    throw new ArgumentException("unknown subApp " + name);
                }
                if (subApp.IsBrowserViewSupported)
                {
                    metadata.OfflineFrontendAddress = BuildOfflineFrontendAddress(subApp.Name);
                    if (string.IsNullOrEmpty(metadata.OnlineFrontendAddress))
                    {
                        metadata.OnlineFrontendAddress = metadata.OfflineFrontendAddress;
                    }
                }

                if (subApp.Name == Constants.SubApps.OLD_GG)
                {
                    if (string.IsNullOrEmpty(metadata.WebServerAddress))
                    {
                        _logger.Error("oldGG was registered with an empty GameSense address");
                    }
                    else
                    {
                        _corePropsService.UpdateGameSenseAddress(metadata.WebServerAddress);
                    }
                }
                else if (subApp.Name == Constants.SubApps.ENGINE)
                {
                    if (string.IsNullOrEmpty(metadata.EncryptedWebServerAddress))
                    {
                        _logger.Error("engine was registered with an empty address");
                    }
                    else
                    {
                        _corePropsService.UpdateEngineEncryptedAddress(metadata.EncryptedWebServerAddress);
                    }
                }

                RegisterHttpClientForSubapp(name, metadata, secretMetadata);

                subApp.Metadata = metadata;
                subApp.SecretMetadata = secretMetadata;
                _knownSubApps[subApp.Name] = subApp;
            }
        }

        /// <summary>
        /// Registers the HTTPS client under the sub-app's name. The plain HTTP client goes under
        /// the GAMESENSE name for OLD_GG and under the sub-app's own name otherwise.
        /// </summary>
        private void RegisterHttpClientForSubapp(string name, SubAppMetadata metadata, SubAppSecretMetadata secretMetadata)
        {
            RegisterHttpsServer(name, metadata, secretMetadata);

            if (name == Constants.SubApps.OLD_GG)
            {
                RegisterHttpServer(Constants.GameSense.GAMESENSE, metadata);
            }
            else
            {
                RegisterHttpServer(name, metadata);
            }
        }

        /// <summary>
        /// Requires a ready sub-app with a plain web address, otherwise it throws
        /// ArgumentException. It blocks on the PUT, and a non-success status throws from
        /// EnsureSuccessStatusCode. A sub-app with no registered client is passed over silently.
        /// </summary>
        public void EnableSubAppFeature(string name, string featureName)
        {
            var subApp = GetSubApp(name);
            if (!subApp.IsReady)
            {
                throw new ArgumentException("subApp " + name + " is not ready yet");
            }

            if (string.IsNullOrEmpty(subApp.Metadata?.WebServerAddress))
            {
                throw new ArgumentException("subapp " + name + " does not have web address set");
            }

            var client = _httpClientRepository.Resolve(name);

            var response = client?.PutAsync(new Uri(Constants.OldGGEndpoints.GetSubAppFeatureUri(featureName), UriKind.Relative), null).Result;
            response?.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Throws when the name is already known. The repository creates the record first and the
        /// mapped result is then added. The color is assigned only if the add succeeded, and an
        /// auto-start sub-app is started at once, with ProcessStarted re-entering the lock.
        /// </summary>
        public void CreateSubApp(SubAppConfiguration subAppConfiguration)
        {
            lock (_knownSubApps)
            {
                if (_knownSubApps.ContainsKey(subAppConfiguration.Name))
                {
                    throw new ArgumentException("subApp " + subAppConfiguration.Name + " already exists");
                }

                var dbEntity = _subAppsRepository.CreateSubApp(subAppConfiguration);
                var subApp = _mapper.Map<SubApp>(dbEntity);
                if (_knownSubApps.TryAdd(subApp.Name, subApp))
                {
                    AssignSubAppColor(subApp.Name);
                }

                if (subApp.AutoStart)
                {
                    _processManagerService.HostProcess(subApp, null, 0);
                }

                _eventManagerService.SendMessage(SubAppCreatedMessage.Build(subApp.Name), ConnectionGroup.All, default);
            }
        }

        /// <summary>
        /// Raised on the thread that called HostProcess, which may already hold the lock. ExitCode
        /// goes back to 0 for the new run.
        /// </summary>
        private void ProcessStarted(object sender, string subAppName)
        {
            lock (_knownSubApps)
            {
                var subApp = GetSubApp(subAppName);
                subApp.IsRunning = true;
                subApp.ExitCode = 0;
                _knownSubApps[subAppName] = subApp;

                _logger.Information("process " + subAppName + " started");
            }

            if (subAppName == Constants.SubApps.OLD_GG)
            {
                _oldGGStateSetter.SetOldGGRunning(true);
            }

            _eventManagerService.SendMessage(SubAppStartingMessage.Build(subAppName), ConnectionGroup.All, default);
        }

        /// <summary>
        /// Called after a process ends by itself, not after a stop the process manager started.
        /// Example: exit code 1 with RetryCount 0 restarts as try #1 with the same arguments and
        /// returns at once, with no shutdown message and no disable check. At RetryCount 3 the
        /// sub-app stays down and the error is tracked.
        /// </summary>
        private void ProcessEnded(object sender, ProcessEndedEventArgs e)
        {
            lock (_knownSubApps)
            {
                // The state is reset first in every case. The exit code is set afterwards, and the
                // later resets leave it in place.
                var subApp = MarkSubAppNotRunning(e.SubAppName);

                subApp.ExitCode = e.ExitCode;
                _knownSubApps[e.SubAppName] = subApp;

                if (e.ExitCode != 0)
                {
                    // This exit code is logged and never restarted, whatever the retry count.
                    if (e.ExitCode == 0x40010004)
                    {
                        _logger.Information($"The sub application {e.SubAppName} was force terminated with 0x40010004. Process will not be restarted.");
                        subApp = MarkSubAppNotRunning(e.SubAppName);
                    }
                    else
                    {
                        if (e.RetryCount < s_maxStartRetryCount)
                        {
                            var retryCount = e.RetryCount + 1;
                            _logger.Warning($"Got an exit error from {e.SubAppName}: 0x{e.ExitCode:x8}. Restarting (try #{retryCount})...");
                            _analyticsService.Track(new SubAppErrorEvent(
                                e.SubAppName,
                                SubAppErrorType.ExitError,
                                $"Process for {e.SubAppName} exited with code: {e.ExitCode}",
                                e.SubAppName));
                            // The process manager has already dropped its entry for this name, so
                            // the restart is not refused as already hosted.
                            _processManagerService.HostProcess(subApp, e.AdditionalArgs, retryCount);
                            return;
                        }

                        _logger.Warning($"Got an exit error from {e.SubAppName}: 0x{e.ExitCode:x8}. Max retry limit {s_maxStartRetryCount} reached.");
                        subApp = MarkSubAppNotRunning(e.SubAppName);

                        _analyticsService.Track(new SubAppErrorEvent(
                            e.SubAppName,
                            SubAppErrorType.ExitError,
                            $"Process for {e.SubAppName} exited with code: {e.ExitCode}",
                            e.SubAppName));

                        if (subApp.Name == Constants.SubApps.OLD_GG)
                        {
                            // Only OLD_GG ending with its retries used up stops the whole
                            // application.
                            _shutdownService.Shutdown(ShutdownReasons.OLD_GG_TERMINATED);
                        }
                    }
                }
                else
                {
                    _logger.Information("process " + e.SubAppName + " ended");
                    subApp = MarkSubAppNotRunning(e.SubAppName);
                }

                // Sent for every end that is not restarted.
                _eventManagerService.SendMessage(SubAppShutdownMessage.Build(subApp.Name), ConnectionGroup.All, default);

                // A sub-app that is not auto-start is also disabled and persisted as such.
                // DisableSubApp re-enters the lock and leaves ENGINE and OLD_GG alone. Its
                // ShutdownProcess call finds no entry, since the process has already gone.
                if (!subApp.AutoStart)
                {
                    DisableSubApp(subApp.Name);
                }
            }
        }

        /// <summary>
        /// Runs on the process's output reader threads. Standard error lines are logged as errors
        /// and standard output lines as information.
        /// </summary>
        private void ProcessOutputs(object sender, ProcessOutputEventArgs e)
        {
            if (_subAppColor.TryGetValue(e.ProcessName, out var color))
            {
                if (e.IsStdErr)
                {
                    _subAppLogger.Error(color, e.ProcessName, e.Line);
                }
                else
                {
                    _subAppLogger.Information(color, e.ProcessName, e.Line);
                }
            }
        }

        private void RegisterHttpsServer(string name, SubAppMetadata metadata, SubAppSecretMetadata secretMetadata)
        {
            if (!string.IsNullOrEmpty(metadata.EncryptedWebServerAddress))
            {
                var baseHttpsUri = new Uri("https://" + metadata.EncryptedWebServerAddress);
                if (!string.IsNullOrEmpty(secretMetadata?.EncryptedWebServerAddressCertText))
                {
                    _httpClientRepository.RegisterHttpsClient(name, baseHttpsUri, secretMetadata.EncryptedWebServerAddressCertText, false);
                }
                else
                {
                    _logger.Error("subApp " + name + " has no cert text for web server address: " + metadata.EncryptedWebServerAddress);
                }
            }
        }

        private void RegisterHttpServer(string name, SubAppMetadata metadata)
        {
            if (!string.IsNullOrEmpty(metadata.WebServerAddress))
            {
                var baseHttpUri = new Uri("http://" + metadata.WebServerAddress);
                _httpClientRepository.RegisterHttpClient(name, baseHttpUri, false);
            }
        }
    }
}
