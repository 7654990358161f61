/*
 * Declares hosting of sub-app processes: starting one from a SubApp with optional arguments and a
 * retry count, stopping one by name, stopping all of them, or stopping the older app's process
 * asynchronously. Start, end and output are reported through events, and the service is
 * disposable.
 */
using GG.Logging;
using GG.Services.Utilities;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using GG.Models.SubApps;
using GG.Services.ApplicationConfiguration;
using GG.Services.Locales;
using GG.Services.Shutdown;
using Mapster;
using System.IO.Abstractions;
using System.Text.Json;
using System.Text.Json.Serialization;
using GG.Models.OverlayNotification;
using GG.Models.WebSocket;
using GG.Services.OverlayNotification;
using GG.Services.Socket.Server;
using Semver;

namespace GG.Services.SubApps.ProcessManager
{
    public interface IProcessManagerService : IDisposable
    {
        event EventHandler<string> ProcessStarted;
        event EventHandler<ProcessEndedEventArgs> ProcessEnded;
        event EventHandler<ProcessOutputEventArgs> ProcessOutputs;
        
        /// <summary>
        /// HostProcess returns void, so callers learn of start, exit and output through
        /// ProcessStarted, ProcessEnded and ProcessOutputs rather than a return value. retryCount
        /// defaults to 0.
        /// </summary>
        void HostProcess(SubApp subApp, string[] additionalArgs = null, int retryCount = 0);
        Task ShutdownProcess(string subAppName);
        Task ShutdownProcesses();
        Task ShutdownOldGGProcess();
    }
}
