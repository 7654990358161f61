/*
 * Collects named shutdown callbacks and, on the first shutdown request, runs them in reverse order
 * of registration, each bounded by its own timeout, then ends the process after a global delay.
 * Push and PushWithTimeout add to a stack under a lock, and shutdown copies that stack under the
 * same lock before running anything. After every callback has finished or timed out, Kill runs on
 * a background task, waits the global timeout and invokes the exit action, which by default is
 * Environment.Exit(0). The requested reason is logged and exposed through Reason, with some
 * reasons remapped along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Models.Shutdown;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class ShutdownStackService : IShutdownStackService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Stack order means the handler pushed last runs first; every access locks on this
        /// instance.
        /// </summary>
        private readonly Stack<ShutdownEvent> _callbacks;
        /// <summary>
        /// Exit action; the three-argument constructor lets a caller replace Environment.Exit and
        /// choose the global timeout.
        /// </summary>
        private readonly Action _exit;
        private readonly TimeSpan _globalTimeout;

        private ShutdownReason _reason;
        /// <summary>
        /// Set on the first shutdown and never reset, so handlers run at most once per instance.
        /// </summary>
        private bool _isShuttingDown;

        /// <summary>
        /// Uses the 10 second global timeout and Environment.Exit(0) as defaults.
        /// </summary>
        public ShutdownStackService(ILogger logger) : this(logger, new Action(() => Environment.Exit(0)), _defaultGlobalTimeout)
        {
        }

        public ShutdownStackService(ILogger logger, Action exitFunc, TimeSpan globalTimeout)
        {
            _logger = logger;
            _exit = exitFunc;
            _callbacks = new Stack<ShutdownEvent>();
            _globalTimeout = globalTimeout;
            _isShuttingDown = false;
        }

        public ShutdownReason Reason => _reason;

        public void Push(string name, Action callback)
        {
            PushWithTimeout(name, _defaultCallbackTimeout, callback);
        }

        public void PushWithTimeout(string name, TimeSpan timeout, Action callback)
        {
            lock (_callbacks)
            {
                _callbacks.Push(new ShutdownEvent
                {
                    Name = name,
                    Timeout = timeout,
                    Callback = callback,
                });
            }
        }

        public void Shutdown(ShutdownReason reason, string shutdownDetails, bool shouldIgnoreInDebug = false)
        {
            ShutdownAndLog(reason, shutdownDetails, shouldIgnoreInDebug);
        }

        public void Shutdown(ShutdownReason reason, bool shouldIgnoreInDebug = false)
        {
            ShutdownAndLog(reason, string.Empty, shouldIgnoreInDebug);
        }

        public bool IsShuttingDown()
        {
            return _isShuttingDown;
        }

        private void Kill()
        {
            _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Waiting for {0} seconds before exiting",
                                        _globalTimeout.TotalSeconds));
            // Blocks a pool thread for the whole global timeout before the exit action is invoked.
            Task.Delay(_globalTimeout).Wait();
            
            _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Timeout of {0} reached, exiting",
                                        _globalTimeout.TotalSeconds));
            _exit.Invoke();
        }

        private void ShutdownAndLog(ShutdownReason reason, string shutdownDetails, bool shouldIgnoreInDebug = false)
        {
            // Reason is stored before the guard, so a later call still replaces Reason even though
            // it runs no handlers.
            _reason = reason;
            if (_isShuttingDown)
            {
                return;
            }

            _isShuttingDown = true;
            LogShutdownMessage(shutdownDetails);

            _logger.TimeAnalysisBegin("Stop services");
            ShutdownEvent[] callbacks;
            lock (_callbacks)
            {
                // Stack.ToArray yields items in pop order, so handlers pushed as A, B, C run as C,
                // B, A. Working on a copy means the lock is not held while callbacks run.
                callbacks = _callbacks.ToArray();
            }
            foreach (var c in callbacks)
            {
                try
                {
                    // Each callback runs on the thread pool while this thread waits up to its
                    // timeout. A callback that throws makes Wait throw, which the catch logs. A
                    // callback that times out is left running while the next one starts. With
                    // three default-timeout handlers, this loop blocks for at most about 6
                    // seconds.
                    if (Task.Run(() => c.Callback()).Wait(c.Timeout))
                    {
                        _logger.Debug("Shutdown handler " + c.Name + " completed");
                    }
                    else
                    {
                        _logger.Error($"Shutdown handler {c.Name} timed out after {c.Timeout.TotalSeconds} seconds");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Shutdown handler " + c.Name + " could not shutdown properly");
                }
            }
            _logger.TimeAnalysisEnd("Stop services");

            _logger.Debug("All shutdown handlers have been called");

            // Not awaited, so Shutdown returns to its caller and the exit happens once the global
            // timeout elapses on the background task.
            Task.Run(() => Kill());
        }

        private void LogShutdownMessage(string shutdownDetails)
        {
            // Reasons without a case here log nothing. Console close and both GG requests are
            // rewritten to ParentProcessExit after logging, so Reason reports ParentProcessExit
            // for them. Details are appended with no separator.
            switch (_reason)
            {
                case ShutdownReason.ParentProcessExit:
                    _logger.Information("Properly shutting down Sonar due to parent process exit." + shutdownDetails);
                    break;
                case ShutdownReason.ConsoleSystemClose:
                    _logger.Information("Properly shutting down due to consol close signal." + shutdownDetails);
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.GGShutdownRequest:
                    _logger.Information("Properly shutting down Sonar as GG is shutting down." + shutdownDetails);
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.GGDisableActionRequest:
                    _logger.Information("Properly shutting down Sonar as disabled action received from GG." +
                                        shutdownDetails);
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.AnotherInstanceIsCurrentlyRunning:
                    _logger.Fatal("Another instance of SteelSeriesSonar.exe is already running." + shutdownDetails);
                    break;
                case ShutdownReason.GGWebsocketClientCannotConnect:
                    _logger.Error("Fails to connect to GG websocket client." + shutdownDetails);
                    break;
                case ShutdownReason.GGWebsocketServerCannotConnect:
                    _logger.Error("Fails to connect to GG websocket server." + shutdownDetails);
                    break;
                case ShutdownReason.GGHttpRegistrationFailed:
                    _logger.Error("Fails to register to GG HTTP clients." + shutdownDetails);
                    break;
                case ShutdownReason.RegisterWebServerFailed:
                    _logger.Error("Fails to register to GG web server." + shutdownDetails);
                    break;
                case ShutdownReason.SendAppReadyFailed:
                    _logger.Error("Fails to send app is ready to GG." + shutdownDetails);
                    break;
                case ShutdownReason.UserServiceFailed:
                    _logger.Error("Fails to start user service." + shutdownDetails);
                    break;
                case ShutdownReason.GGHealthMonitoringFailed:
                    _logger.Error("Fails to monitor GG health." + shutdownDetails);
                    break;
                case ShutdownReason.OnboardingServiceFailed:
                    _logger.Error("Fails to register to onboarding service." + shutdownDetails);
                    break;
                case ShutdownReason.ChatMixServiceFailed:
                    _logger.Error("Fails to register to chatmix service." + shutdownDetails);
                    break;
                case ShutdownReason.AudioDeviceMetadataServiceFailed:
                    _logger.Error("Fails to register to audio device metadata service." + shutdownDetails);
                    break;
                case ShutdownReason.AgsBasicControlInitFailed:
                    _logger.Error("Fails to initialize AGS Basic control." + shutdownDetails);
                    break;
                case ShutdownReason.StreamingRedirectionLibraryInitFailed:
                    _logger.Error("Fails to initialize Redirection library." + shutdownDetails);
                    break;
            }
        }

        /// <summary>
        /// Defaults used by the one-argument constructor and by Push.
        /// </summary>
        private static readonly TimeSpan _defaultGlobalTimeout = TimeSpan.FromSeconds(10.0);
        private static readonly TimeSpan _defaultCallbackTimeout = TimeSpan.FromSeconds(2.0);
    }
}
