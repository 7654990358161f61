/*
 * Starts sub-app executables as hidden child processes with redirected output, keeps one
 * HostedProcess per sub-app name in a concurrent dictionary, and reports each process through
 * three events. HostProcess builds the start info and environment, registers the entry, starts the
 * process and hands it to WaitForExit. When the process ends, WaitForExit removes the entry and
 * raises ProcessEnded, unless a stop path set Stopping first. For the OLD_GG sub-app, a background
 * poll reads the info file that the sub-app writes, then calls back into ISubAppsService to
 * register it and mark it ready. The stop paths set Stopping, wait a grace period on the Exited
 * task, and then kill the process tree.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Net;
using System.Text.Json;
using GG.Models.SubApps;
using GG.Services.ApplicationConfiguration;
using GG.Services.Utilities;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.Logging;

namespace GG.Services.SubApps.ProcessManager
{
    public class ProcessOutputEventArgs : EventArgs
    {
        public required string ProcessName { get; set; }
        public required string Line { get; set; }
        /// <summary>
        /// True when the line came from standard error, which SubAppsService logs as an error
        /// rather than as information.
        /// </summary>
        public bool IsStdErr { get; set; }
    }

    public class ProcessEndedEventArgs : EventArgs
    {
        public required string SubAppName { get; set; }
        public int ExitCode { get; set; }
        /// <summary>
        /// The arguments of the start that ended, so a handler can restart the sub-app with the
        /// same ones.
        /// </summary>
        public string[] AdditionalArgs { get; set; }
        /// <summary>
        /// The try number the ended start was given: 0 for a first start, and one higher on each
        /// restart by SubAppsService.
        /// </summary>
        public int RetryCount { get; set; }
    }

    /// <summary>
    /// Hosts the sub-app processes: old GG is the GG client executable of the install folder, every
    /// other sub-app is apps/&lt;name&gt;/&lt;executable name&gt; there. A sub-app reaches GG through its
    /// environment: GG_SERVER_ADDRESS (https://127.0.0.1:port) and GG_CERT_TEXT (GG's certificate,
    /// PEM). Old GG also gets OLDGG_INFO, the file it writes its address and certificate to once it
    /// listens; GG then registers it and marks it ready, which starts GG's proxy to it.
    /// Each output line is raised as ProcessOutputs. ProcessEnded is raised for a process that ends
    /// by itself, not for one that GG stops, so a stop never counts as a crash. An executable that
    /// is missing or cannot be started is logged and nothing is raised: it is not a start that
    /// failed, so it is not retried.
    /// </summary>
    public class ProcessManagerService : IProcessManagerService
    {
        public const string GGServerAddressVariable = "GG_SERVER_ADDRESS";
        public const string GGCertTextVariable = "GG_CERT_TEXT";
        public const string OldGGInfoVariable = "OLDGG_INFO";

        /// <summary>
        /// Grace period for each non-OLD_GG process when they are all stopped together at shutdown.
        /// </summary>
        private static readonly TimeSpan s_stopGracePeriod = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Longer grace period for OLD_GG, which ShutdownSubApplications first asks to exit over
        /// HTTP.
        /// </summary>
        private static readonly TimeSpan s_oldGGStopGracePeriod = TimeSpan.FromSeconds(5);
        /// <summary>
        /// How long Stop waits after a kill before it returns, whether or not the process has ended
        /// by then.
        /// </summary>
        private static readonly TimeSpan s_killWait = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Poll period for the OLD_GG info file while that process runs.
        /// </summary>
        private static readonly TimeSpan s_oldGGInfoPollInterval = TimeSpan.FromMilliseconds(250);

        private readonly string _ggServerAddress;
        private readonly string _certPem;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly IInjectableProcess _injectableProcess;
        private readonly IFileSystem _fileSystem;
        private readonly IServiceProvider _services;
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by sub-app name. An entry exists from just before Start until WaitForExit sees the
        /// end. Removal always passes the HostedProcess as well, so an entry already replaced by a
        /// newer start of the same name is left alone.
        /// </summary>
        private readonly ConcurrentDictionary<string, HostedProcess> _processes = new();

        public event EventHandler<string>? ProcessStarted;
        public event EventHandler<ProcessEndedEventArgs>? ProcessEnded;
        public event EventHandler<ProcessOutputEventArgs>? ProcessOutputs;

        /// <summary>
        /// Pairs a sub-app with its process. Exited stays a completed task until HostProcess
        /// replaces it with the WaitForExit task; Stop and the OLD_GG poll both await it.
        /// </summary>
        private sealed class HostedProcess(SubApp subApp, IProcess process)
        {
            public SubApp SubApp { get; } = subApp;
            public IProcess Process { get; } = process;
            public Task Exited { get; set; } = Task.CompletedTask;
            /// <summary>
            /// Set by the stop paths on other threads and read by WaitForExit after the exit, hence
            /// volatile. When it is true, the end is only logged and raises no ProcessEnded.
            /// </summary>
            public volatile bool Stopping;
        }

        public ProcessManagerService(int port,
            string certPem,
            IApplicationConfigurationService applicationConfigurationService,
            IInjectableProcess injectableProcess,
            IFileSystem fileSystem,
            IServiceProvider services,
            ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(certPem);

            _ggServerAddress = $"https://{IPAddress.Loopback}:{port}";
            _certPem = certPem;
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            _injectableProcess = injectableProcess ?? throw new ArgumentNullException(nameof(injectableProcess));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _services = services ?? throw new ArgumentNullException(nameof(services));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        private bool IsOldGG(SubApp subApp) => subApp.Name == Constants.SubApps.OLD_GG;

        /// <summary>
        /// Example: InstallPath C:\App, name engine and ExecutableName engine.exe give
        /// C:\App\apps\engine\engine.exe. For OLD_GG the configured client path is used instead and
        /// ExecutableName plays no part.
        /// </summary>
        private string GetExecutablePath(SubApp subApp) => IsOldGG(subApp)
            ? _applicationConfigurationService.GGClientExecutablePath
            : Path.Combine(_applicationConfigurationService.InstallPath, "apps", subApp.Name, subApp.ExecutableName);

        /// <summary>
        /// Passed to OLD_GG in OLDGG_INFO. The poll reads this file, and HostProcess deletes any
        /// existing copy before each OLD_GG start.
        /// </summary>
        private string OldGGInfoPath => Path.Combine(_applicationConfigurationService.DataPath, "oldGG.json");

        /// <summary>
        /// Returns without raising anything when the name is already hosted, when the executable
        /// file is missing, or when Start throws. retryCount is only logged and carried through
        /// WaitForExit into ProcessEnded, so a handler can count restarts.
        /// </summary>
        public void HostProcess(SubApp subApp, string[] additionalArgs = null, int retryCount = 0)
        {
            ArgumentNullException.ThrowIfNull(subApp);

            if (_processes.ContainsKey(subApp.Name))
            {
                _logger.Warning($"process {subApp.Name} is already hosted");
                return;
            }

            var executablePath = GetExecutablePath(subApp);
            if (!_fileSystem.File.Exists(executablePath))
            {
                _logger.Error($"cannot start {subApp.Name}: {executablePath} does not exist");
                return;
            }

            // UseShellExecute must be false for both the stream redirection and the Environment
            // entries to take effect. The working directory is the executable's own folder, so
            // relative paths in the sub-app resolve there.
            var startInfo = new ProcessStartInfo(executablePath, additionalArgs ?? [])
            {
                WorkingDirectory = Path.GetDirectoryName(executablePath),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.Environment[GGServerAddressVariable] = _ggServerAddress;
            startInfo.Environment[GGCertTextVariable] = _certPem;
            if (IsOldGG(subApp))
            {
                // A file left by an earlier run would be read as this run's address.
                if (_fileSystem.File.Exists(OldGGInfoPath))
                {
                    _fileSystem.File.Delete(OldGGInfoPath);
                }

                startInfo.Environment[OldGGInfoVariable] = OldGGInfoPath;
            }

            var process = _injectableProcess.NewProcess();
            process.StartInfo = startInfo;
            process.EnableRaisingEvents = true;
            // Handlers are attached before Start. RaiseOutput drops the null line that marks the
            // end of a stream.
            process.OutputDataReceived += (_, e) => RaiseOutput(subApp.Name, e.Data, isStdErr: false);
            process.ErrorDataReceived += (_, e) => RaiseOutput(subApp.Name, e.Data, isStdErr: true);

            var hosted = new HostedProcess(subApp, process);
            // The entry is added before Start and removed again if Start throws, so a failed start
            // leaves no record and raises no event.
            _processes[subApp.Name] = hosted;
            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                _processes.TryRemove(KeyValuePair.Create(subApp.Name, hosted));
                _logger.Error($"cannot start {subApp.Name} ({executablePath}): {e.Message}");
                return;
            }

            _logger.Debug($"started {subApp.Name}: {executablePath} (try #{retryCount})");
            // Raised synchronously on the caller's thread before output reading begins, so
            // subscribers see the start before any ProcessOutputs for this process.
            ProcessStarted?.Invoke(this, subApp.Name);

            // Reading can begin only after Start. Without it, the redirected pipes could fill up
            // and block the child process.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The task is stored before the OLD_GG poll starts, because the poll loops only while
            // this task is incomplete.
            hosted.Exited = WaitForExit(hosted, additionalArgs, retryCount);

            if (IsOldGG(subApp))
            {
                // Not awaited: the poll runs alongside and ends by itself once the info file is
                // read or the process ends.
                _ = RegisterOldGGWhenListening(hosted);
            }
        }

        private void RaiseOutput(string subAppName, string? line, bool isStdErr)
        {
            if (line != null)
            {
                ProcessOutputs?.Invoke(this, new ProcessOutputEventArgs { ProcessName = subAppName, Line = line, IsStdErr = isStdErr });
            }
        }

        private async Task WaitForExit(HostedProcess hosted, string[] additionalArgs, int retryCount)
        {
            // Returns once the process has ended and its output has been read to the end.
            await hosted.Process.WaitForExitAsync(CancellationToken.None).ConfigureAwait(false);
            var exitCode = hosted.Process.ExitCode;
            // The entry is removed before ProcessEnded is raised, so a handler that restarts the
            // same sub-app is not turned away as already hosted.
            _processes.TryRemove(KeyValuePair.Create(hosted.SubApp.Name, hosted));

            if (hosted.Stopping)
            {
                _logger.Debug($"process {hosted.SubApp.Name} stopped (exit code {exitCode})");
                return;
            }

            // Handler errors are logged here so they do not fault the Exited task. Ended catches
            // only timeouts, so a faulted Exited would make Stop throw.
            try
            {
                ProcessEnded?.Invoke(this, new ProcessEndedEventArgs
                {
                    SubAppName = hosted.SubApp.Name,
                    ExitCode = exitCode,
                    AdditionalArgs = additionalArgs,
                    RetryCount = retryCount,
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, $"handling the end of {hosted.SubApp.Name} failed");
            }
        }

        /// <summary>
        /// Waits for the info file that old GG writes once it listens ({ "address": "host:port",
        /// "certPem": "..." }) and registers old GG with it, as long as this process runs.
        /// </summary>
        private async Task RegisterOldGGWhenListening(HostedProcess hosted)
        {
            while (!hosted.Exited.IsCompleted)
            {
                if (TryReadOldGGInfo(out var address, out var certPem))
                {
                    try
                    {
                        // Resolved here rather than in the constructor: SubAppsService takes
                        // IProcessManagerService, so a constructor dependency would be circular.
                        var subAppsService = _services.GetRequiredService<ISubAppsService>();
                        // The file's address is stored as the encrypted HTTPS address, which
                        // SetSubAppReady needs, together with the certificate, to start the proxy.
                        subAppsService.RegisterSubApp(Constants.SubApps.OLD_GG,
                            new SubAppMetadata { EncryptedWebServerAddress = address },
                            new SubAppSecretMetadata { EncryptedWebServerAddressCertText = certPem });
                        subAppsService.SetSubAppReady(Constants.SubApps.OLD_GG);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"cannot register {Constants.SubApps.OLD_GG} from {OldGGInfoPath}");
                    }

                    return;
                }

                await Task.WhenAny(hosted.Exited, Task.Delay(s_oldGGInfoPollInterval)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// False while the file is missing or not yet whole.
        /// </summary>
        private bool TryReadOldGGInfo(out string address, out string certPem)
        {
            address = certPem = null;
            try
            {
                using var info = JsonDocument.Parse(_fileSystem.File.ReadAllText(OldGGInfoPath));
                address = info.RootElement.GetProperty("address").GetString();
                certPem = info.RootElement.GetProperty("certPem").GetString();
                return true;
            }
            catch (Exception e) when (e is IOException or JsonException or KeyNotFoundException or InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// With a zero grace period the wait times out at once unless the process has already
        /// ended, so a running process is killed straight away.
        /// </summary>
        public Task ShutdownProcess(string subAppName)
        {
            return ShutdownProcessAfter(subAppName, TimeSpan.Zero);
        }

        /// <summary>
        /// Old GG is left running: it is asked to exit over HTTP and stopped afterwards.
        /// </summary>
        public Task ShutdownProcesses()
        {
            // Stops every non-OLD_GG process in parallel, each with its own grace period. It works
            // from a snapshot of the dictionary taken at the call, so processes hosted afterwards
            // are not included.
            return Task.WhenAll(_processes.Values
                .Where(hosted => !IsOldGG(hosted.SubApp))
                .Select(hosted => Stop(hosted, s_stopGracePeriod)));
        }

        public Task ShutdownOldGGProcess()
        {
            return ShutdownProcessAfter(Constants.SubApps.OLD_GG, s_oldGGStopGracePeriod);
        }

        private Task ShutdownProcessAfter(string subAppName, TimeSpan gracePeriod)
        {
            // An unknown or already ended sub-app gives a completed task and nothing is stopped.
            return _processes.TryGetValue(subAppName, out var hosted) ? Stop(hosted, gracePeriod) : Task.CompletedTask;
        }

        /// <summary>
        /// Gives the process the grace period to end by itself, then kills it and its children.
        /// </summary>
        private async Task Stop(HostedProcess hosted, TimeSpan gracePeriod)
        {
            hosted.Stopping = true;

            if (!await Ended(hosted, gracePeriod).ConfigureAwait(false))
            {
                Kill(hosted);
                await Ended(hosted, s_killWait).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns false only on timeout. The wait itself neither cancels nor touches the process.
        /// </summary>
        private static async Task<bool> Ended(HostedProcess hosted, TimeSpan timeout)
        {
            try
            {
                await hosted.Exited.WaitAsync(timeout).ConfigureAwait(false);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        private void Kill(HostedProcess hosted)
        {
            try
            {
                // Killing the whole tree also ends any child processes the sub-app started.
                hosted.Process.Kill(entireProcessTree: true);
            }
            catch (InvalidOperationException)
            {
                // It has ended in the meantime.
            }
            catch (Exception e)
            {
                _logger.Error($"cannot stop {hosted.SubApp.Name}: {e.Message}");
            }
        }

        /// <summary>
        /// Kills every hosted process without a grace period and without waiting; Stopping keeps
        /// their ends from raising ProcessEnded. WaitForExit removes the entries later, as each
        /// exit is seen.
        /// </summary>
        public void Dispose()
        {
            foreach (var hosted in _processes.Values)
            {
                hosted.Stopping = true;
                Kill(hosted);
            }

            GC.SuppressFinalize(this);
        }
    }
}
