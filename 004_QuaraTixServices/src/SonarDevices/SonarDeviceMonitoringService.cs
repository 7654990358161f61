/*
 * Listens for audio endpoint add, remove and state-change events and keeps those for devices that
 * have a role. Once the events stop arriving, it validates all role-bearing endpoints and logs an
 * error if they are misconfigured. Each kept event goes into a locked list and starts a background
 * wait loop if none is running. The loop sleeps 30 seconds and repeats while the event count keeps
 * changing. When a pass sees no new events, EvaluateAndLog runs the validation and clears the
 * list. Shutdown unhooks the handlers and cancels the loop.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.SonarDevices.Monitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraTix.Services.SonarDevices
{
    public class SonarDeviceMonitoringService : ISonarDeviceMonitoringService
    {
        /// <summary>
        /// The count must stay unchanged for one whole window of this length, so evaluation happens
        /// at least 30 seconds after the last event.
        /// </summary>
        private readonly TimeSpan _stabilizationDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Shared by every wait loop. Once Shutdown cancels it, the IsCancellationRequested check
        /// keeps new loops from starting.
        /// </summary>
        private readonly CancellationTokenSource _stabilizationCts = new();
        /// <summary>
        /// The running loop, if any. A completed task lets the next event start a new loop.
        /// </summary>
        private Task? _stabilizationTask;

        private readonly IAudioDevicesInteropService _audioDevicesInteropService;
        private readonly ILogger _logger;

        private bool _isDisposed;

        private readonly object _eventListLock = new();
        /// <summary>
        /// Holds the events since the last evaluation. Event handlers write it and the wait loop
        /// reads it, so every access takes _eventListLock.
        /// </summary>
        private readonly List<EndpointEventInfo> _eventList = [];

        public SonarDeviceMonitoringService(IAudioDevicesInteropService audioDevicesInteropService, ILogger logger)
        {

            _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _audioDevicesInteropService.DeviceStateEvent += OnDeviceStateEvent;
            _audioDevicesInteropService.DeviceAddedEvent += OnDeviceAddedEvent;
            _audioDevicesInteropService.DeviceRemovedEvent += OnDeviceRemovedEvent;
        }

        public void Shutdown()
        {
            // Repeated calls do nothing, so the token source is cancelled and disposed only once.
            if (_isDisposed) return;

            _audioDevicesInteropService.DeviceStateEvent -= OnDeviceStateEvent;
            _audioDevicesInteropService.DeviceAddedEvent -= OnDeviceAddedEvent;
            _audioDevicesInteropService.DeviceRemovedEvent -= OnDeviceRemovedEvent;

            _stabilizationCts.Cancel();
            _stabilizationCts.Dispose();

            _isDisposed = true;
        }

        private void OnDeviceRemovedEvent(object? sender, DeviceEventArgs e)
        {
            OnEvent(new EndpointEventInfo(e.DeviceID, EndpointEventType.Remove));
        }

        private void OnDeviceAddedEvent(object? sender, DeviceEventArgs e)
        {
            OnEvent(new EndpointEventInfo(e.DeviceID, EndpointEventType.Add));
        }

        private void OnDeviceStateEvent(object? sender, DeviceStateEventArgs e)
        {
            OnEvent(new EndpointEventInfo(e.DeviceID, EndpointEventType.StatusChange, e.State));
        }

        private void OnEvent(EndpointEventInfo info)
        {
            var audioDevice = _audioDevicesInteropService.GetAudioDevice(info.DeviceId);
            // Events for unknown devices, or for devices with role None, are dropped and never
            // start a wait loop.
            if (audioDevice == null || audioDevice.Role == DeviceRole.None)
            {
                return;
            }

            info.Role = audioDevice.Role;

            TrackEvent(info);
            StartStabilizationWaitLoop();
        }

        private void TrackEvent(EndpointEventInfo info)
        {
            lock (_eventListLock)
            {
                _eventList.Add(info);
            }
        }

        private void StartStabilizationWaitLoop()
        {
            // if we are already waiting for stabilizing after an event, don't do it again
            if (_stabilizationTask is not null && !_stabilizationTask.IsCompleted || _stabilizationCts.IsCancellationRequested)
            {
                return;
            }

            // The task is not awaited. WaitForStabilization handles its own cancellation and
            // exceptions.
            _stabilizationTask = WaitForStabilization(_stabilizationCts.Token);
        }

        private void EvaluateAndLog()
        {

            // Validates every active or disabled device with a role, not only the devices named in
            // the recorded events.
            var validationResult = EndpointsStatusValidator.ValidateSchema(
                    _audioDevicesInteropService
                        .GetAudioDeviceList(State.Active | State.Disabled)
                            .Where(d => d.Role != DeviceRole.None)
                        );

            if (!validationResult.IsValid)
            {
                lock (_eventListLock)
                {
                    // The recorded events are logged only when validation fails, so the log shows
                    // which actions came before the bad state.
                    foreach (var info in _eventList)
                    {
                        _logger.Debug($"Action {info.Action} on device {info.DeviceId} to {info.State}");
                    }
                }
                _logger.Debug(validationResult.ActualState.ToString());
                _logger.Error("Misconfigured Sonar endpoints");
            }

            lock (_eventListLock)
            {
                // The list is cleared whether validation passed or not, so the next loop counts
                // only later events.
                _eventList.Clear();
            }
        }

        private async Task WaitForStabilization(CancellationToken token)
        {
            try
            {
                int initCount, currentEventCount;
                // For example, a pass starts with 2 events and a third arrives during the delay.
                // It ends with 3 ≠ 2, so the loop repeats. A pass that starts and ends at 3 exits
                // and evaluates.
                do
                {
                    lock (_eventListLock)
                    {
                        initCount = _eventList.Count;
                    }

                    // A cancellation seen here breaks out of the loop, and execution then
                    // continues to EvaluateAndLog.
                    if (token.IsCancellationRequested)
                        break;

                    // Cancellation during the delay throws TaskCanceledException. The first catch
                    // handles it, and no evaluation runs.
                    await Task.Delay(_stabilizationDelay, token);

                    lock (_eventListLock)
                    {
                        currentEventCount = _eventList.Count;
                    }
                } while (currentEventCount != initCount); // keep waiting while the number of events increases
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and also skips evaluation. The recorded events stay
                // in the list for the next loop.
                _logger.Error("Stabilization loop failure", ex);
                return;
            }

            EvaluateAndLog();
        }
    }
}
