/*
 * Runs registered teardown callbacks in reverse order of registration when shutdown is requested,
 * then exits the process after a delay. Callers register named callbacks through Push or
 * PushWithTimeout into one locked stack. Either Shutdown overload leads to ShutdownAndLog, which
 * records the reason, logs a message chosen by it, and runs each callback on a worker task limited
 * by that callback's timeout. It then starts a background task that waits the global timeout
 * before calling the exit action. Only the first Shutdown call takes effect; later calls return at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Models.Shutdown;

namespace QuaraTix.Services.ShutdownStack
{
    public class ShutdownStackService : IShutdownStackService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Locked on itself because registrations may come from several threads; shutdown reads it
        /// only as a snapshot.
        /// </summary>
        private readonly Stack<ShutdownEvent> _callbacks;
        /// <summary>
        /// Called once the global delay ends; the short constructor supplies Environment.Exit(0),
        /// and the longer one lets callers pass their own action.
        /// </summary>
        private readonly Action _exit;
        private readonly TimeSpan _globalTimeout;
        /// <summary>
        /// Set when shutdown starts and may be rewritten by LogShutdownMessage, so Reason can
        /// differ from the value passed to Shutdown.
        /// </summary>
        private ShutdownReason _reason;
        private static readonly TimeSpan _defaultGlobalTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan _defaultCallbackTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Set before any callback runs, so a Shutdown call made from inside a callback returns at
        /// once instead of re-entering.
        /// </summary>
        private bool _isShuttingDown;

        public ShutdownStackService(ILogger logger) : this(logger, () => Environment.Exit(0), _defaultGlobalTimeout)
        { }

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
            // Callbacks pushed without an explicit timeout get two seconds each.
            PushWithTimeout(name, _defaultCallbackTimeout, callback);
        }

        public void PushWithTimeout(string name, TimeSpan timeout, Action callback)
        {
            lock (_callbacks)
            {
                _callbacks.Push(new ShutdownEvent { Name = name, Timeout = timeout, Callback = callback });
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

        public bool IsShuttingDown() => _isShuttingDown;

        private void Kill()
        {
            _logger.Debug(string.Format(CultureInfo.InvariantCulture,"Waiting for {0} seconds before exiting", _globalTimeout.TotalSeconds));

            // Blocks only the background task started by ShutdownAndLog, not its caller; with the
            // default, exit comes about ten seconds after the callbacks finish.
            Task.Delay(_globalTimeout).Wait();
            _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Timeout of {0} reached, exiting", _globalTimeout.TotalSeconds));
            _exit();
        }

        private void ShutdownAndLog(ShutdownReason reason, string shutdownDetails,
            bool shouldIgnoreInDebug = false)
        {
            if (_isShuttingDown)
                return;

            _reason = reason;
            _isShuttingDown = true;
            LogShutdownMessage(shutdownDetails);

            _logger.TimeAnalysisBegin("Stop services");
            // A Stack's copy lists the most recently pushed callback first, so teardown runs in
            // reverse order of registration. A push during shutdown does not change the copy.
            ShutdownEvent[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToArray();
            }
            foreach (var handler in callbacks)
            {
                try
                {
                    // Each callback runs on a pool task and is waited on for at most its own
                    // timeout. On timeout the wait returns false and the loop moves on, but the
                    // callback is not cancelled and may still be running when the next one starts.
                    // A callback that throws faults its task, and Wait rethrows that exception
                    // into the catch below, so one failing handler does not stop the rest.
                    if (Task.Run(() => handler.Callback()).Wait(handler.Timeout))
                    {
                        _logger.Debug("Shutdown handler " + handler.Name + " completed");
                    }
                    else
                    {
                        _logger.Error($"Shutdown handler {handler.Name} timed out after {handler.Timeout.TotalSeconds} seconds");
                    }
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Shutdown handler " + handler.Name + " could not shutdown properly");
                }
            }
            _logger.TimeAnalysisEnd("Stop services");

            _logger.Debug("All shutdown handlers have been called");
        
            // Not awaited: ShutdownAndLog returns to its caller right away while the exit delay
            // runs on another thread.
            Task.Run(() => Kill());
        }

        private void LogShutdownMessage(string shutdownDetails)
        {
            // Reasons without a case log nothing. The details string is appended straight after
            // the period, with no separator.
            switch (_reason)
            {
                case ShutdownReason.ParentProcessExit:
                    _logger.Information("Properly shutting down Sonar due to parent process exit." + shutdownDetails);
                    break;
                case ShutdownReason.ConsoleCloseSignal:
                    _logger.Information("Properly shutting down due to consol close signal." + shutdownDetails);
                    // After logging, this reason and the two below are reported through Reason as
                    // ParentProcessExit; for example, Shutdown(ConsoleCloseSignal) leaves Reason
                    // equal to ParentProcessExit.
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.ChatMixServiceExiting:
                    _logger.Information("Properly shutting down Sonar as GG is shutting down." + shutdownDetails);
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.DisabledActionReceived:
                    _logger.Information("Properly shutting down Sonar as disabled action received from GG." + shutdownDetails);
                    _reason = ShutdownReason.ParentProcessExit;
                    break;
                case ShutdownReason.AnotherProcessIsRunning:
                    // Only this case logs at Fatal; the failure cases below log at Error.
                    _logger.Fatal("Another instance of SteelSeriesSonar.exe is already running." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToConnectToGGWebSocketClient:
                    _logger.Error("Fails to connect to GG websocket client." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToConnectToGGWebSocketServer:
                    _logger.Error("Fails to connect to GG websocket server." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToRegisterToGGHTTPClients:
                    _logger.Error("Fails to register to GG HTTP clients." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToRegisterToGGWebServer:
                    _logger.Error("Fails to register to GG web server." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToSendAppIsReadyToGG:
                    _logger.Error("Fails to send app is ready to GG." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToStartUserService:
                    _logger.Error("Fails to start user service." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToMonitorGGHealth:
                    _logger.Error("Fails to monitor GG health." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToRegisterToOnboardingService:
                    _logger.Error("Fails to register to onboarding service." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToRegisterToChatMixService:
                    _logger.Error("Fails to register to chatmix service." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToRegisterToEngineCommunicationService:
                    _logger.Error("Fails to register to engine communication service." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToInitializeRedirectionLibrary:
                    _logger.Error("Fails to initialize Redirection library." + shutdownDetails);
                    break;
                case ShutdownReason.FailsToInitializeAGSBasicControl:
                    _logger.Error("Fails to initialize AGS Basic control." + shutdownDetails);
                    break;
            }
        }
    }
}
