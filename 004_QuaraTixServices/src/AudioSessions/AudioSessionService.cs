/*
 * Turns the interop service's device and session notifications into SessionOpened and
 * SessionClosed events, with each session's routing-error flag looked up in the routing repository
 * and IsRoutingErrorProne set to false. Register subscribes to the interop events and raises
 * SessionOpened for each active session already present on every known device; Unregister detaches
 * those handlers. When a session opens, a background task raises SessionClosed for active sessions
 * of the same process on other devices that share the opened device's data flow. The query methods
 * return sessions with the same flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.AudioDeviceRouting.Repository;

namespace QuaraTix.Services.AudioSessions
{
    public class AudioSessionService : IAudioSessionService
    {
        readonly ILogger _logger;
        readonly IAudioDevicesInteropService _audioDevicesInteropService;
        readonly IAudioDevicesInformationService _audioDevicesInformationService;
        readonly IAudioDeviceRoutingRepository _audioDeviceRoutingRepository;
        /// <summary>
        /// Makes Register and Unregister idempotent, so handlers are attached at most once.
        /// </summary>
        bool _registered;

        public event EventHandler<AudioSessionEventArgs> SessionOpened;
        public event EventHandler<AudioSessionEventArgs> SessionClosed;

        public AudioSessionService(ILogger logger,
                                   IAudioDevicesInteropService audioDevicesInteropService,
                                   IAudioDevicesInformationService audioDevicesInformationService,
                                   IAudioDeviceRoutingRepository audioDeviceRoutingRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDeviceRoutingRepository = audioDeviceRoutingRepository ?? throw new ArgumentNullException(nameof(audioDeviceRoutingRepository));
        }

        public void Register()
        {
            if(! _registered)
            {
                _audioDevicesInteropService.DeviceAddedEvent += OnDeviceAdded;
                _audioDevicesInteropService.SessionOpen += OnSessionOpened;
                _audioDevicesInteropService.SessionClose += OnSessionClosed;

                // Sessions that already exist are announced through the same path that a newly
                // added device takes.
                var devices = _audioDevicesInformationService.GetAudioDevices();
                foreach(var device in devices)
                {
                    AddDeviceAudioSessions(device.ID);
                }
                _registered = true;
            }
        }

        public void Unregister() 
        {
            if(_registered)
            {
                _audioDevicesInteropService.DeviceAddedEvent -= OnDeviceAdded;
                _audioDevicesInteropService.SessionClose -= OnSessionClosed;
                _audioDevicesInteropService.SessionOpen -= OnSessionOpened;
                _registered = false;
            }
        }

        public IEnumerable<KeyValuePair<AudioDevice, IEnumerable<AudioSession>>> GetDevicesAudioSessions(bool onlySteelSeriesVAD, bool removeSteelSeriesVAD)
        {
            // The two filters exclude each other: one keeps only VAD devices and the other removes
            // them.
            if(onlySteelSeriesVAD && removeSteelSeriesVAD)
            {
                throw new ArgumentException($"{nameof(onlySteelSeriesVAD)} and {nameof(removeSteelSeriesVAD)} cannot be true at the same time");
            }

            var devicesSessions = new Dictionary<AudioDevice, IEnumerable<AudioSession>>();
            var devices = _audioDevicesInformationService.GetAudioDevices(onlySteelSeriesVad: onlySteelSeriesVAD, removeSteelSeriesVad: removeSteelSeriesVAD);
            if (devices is not null)
            {
                foreach (var device in devices)
                {
                    try
                    {
                        // GetSessions runs now, and a failure there drops only that device. The
                        // Select is lazy, so the routing lookup runs again each time a caller
                        // enumerates a device's sessions.
                        devicesSessions.Add(device, _audioDevicesInteropService.GetSessions(device.ID).Select(s => s with { IsRoutingErrorProne = false, RoutingErrorDetected = _audioDeviceRoutingRepository.HasRoutingError(s.ProcessId) }));
                    }
                    catch
                    {

                    }
                }
            }
            return devicesSessions;
        }

        public IEnumerable<AudioSession> GetDeviceAudioSessions(string deviceId)
        {
            // Null and empty ids are both rejected with ArgumentException before the interop
            // service is called.
            if(string.IsNullOrEmpty(deviceId)) {throw new ArgumentException("Can't be null or empty", nameof(deviceId));}
            return _audioDevicesInteropService.GetSessions(deviceId).Select(s => s with { IsRoutingErrorProne = false, RoutingErrorDetected = _audioDeviceRoutingRepository.HasRoutingError(s.ProcessId) });
        }

        public IEnumerable<string> GetProcessDeviceIds(int processId)
        {
            var devices = _audioDevicesInformationService.GetAudioDevices();
            List<string> matchSessionDevicesId = new();
            foreach(var devicesId in devices.Select(x => x.ID))
            {
                try
                {
                    // ToList takes a snapshot of the sessions. A device id is added once per
                    // matching active session, so a process with two active sessions on one device
                    // lists that id twice.
                    foreach (AudioSession session in _audioDevicesInteropService.GetSessions(devicesId).ToList())
                    {
                        if (session.ProcessId == processId && session.State == AudioSessionState.Active)
                            matchSessionDevicesId.Add(devicesId);
                    }
                }
                catch
                {

                }
            }
            return matchSessionDevicesId;
        }

        void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            // A null argument is ignored.
            if(e is not null)
            {
                AddDeviceAudioSessions(e.DeviceID);
            }
        }

        void AddDeviceAudioSessions(string deviceId)
        {
            try
            {
                foreach (var session in _audioDevicesInteropService.GetSessions(deviceId))
                {
                    if (session.State == AudioSessionState.Active)
                    {
                        // Only active sessions are announced, and each event carries a copy of the
                        // session with the routing flags set.
                        SessionOpened?.Invoke(this, new AudioSessionEventArgs(deviceId, session with { IsRoutingErrorProne = false, RoutingErrorDetected = _audioDeviceRoutingRepository.HasRoutingError(session.ProcessId) }));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on one device is logged as a warning and does not stop Register from
                // looping over the others.
                _logger.Warning(ex, $"Unable to get audio session for device {deviceId}");
            }
        }

        void OnSessionClosed(object sender, AudioSessionEventArgs e)
        {
            // Here the flags are written onto the incoming session object itself, and subscribers
            // receive that same event args object.
            e.AudioSession.IsRoutingErrorProne = false;
            e.AudioSession.RoutingErrorDetected = _audioDeviceRoutingRepository.HasRoutingError(e.AudioSession.ProcessId);
            SessionClosed?.Invoke(this, e);
        }

        void OnSessionOpened(object sender, AudioSessionEventArgs e)
        {
            e.AudioSession.IsRoutingErrorProne = false;
            e.AudioSession.RoutingErrorDetected = _audioDeviceRoutingRepository.HasRoutingError(e.AudioSession.ProcessId);
            SessionOpened?.Invoke(this, e);

            // Fire-and-forget: the cleanup scan runs on the thread pool after subscribers have
            // already received SessionOpened.
            _ = Task.Run(() =>
            {
                var devicesSessions = GetDevicesAudioSessions(false, false);
                foreach (KeyValuePair<AudioDevice, IEnumerable<AudioSession>> deviceSessions in devicesSessions)
                {
                    CleanDeviceSessions(deviceSessions, e.AudioSession.ProcessId, e.DeviceId);
                }
            });

        }

        private void CleanDeviceSessions(KeyValuePair<AudioDevice, IEnumerable<AudioSession>> deviceSessions, int openedProcessId, string openedDeviceId)
        {

            var deviceId = deviceSessions.Key.ID;
            // The device the session opened on is skipped, so the new session itself is never
            // reported as closed.
            if (openedDeviceId == deviceId)
            {
                return;
            }

            // Example: process 42 opens a session on headset output. Speaker output with an active
            // session of process 42 then gets SessionClosed for it, while a microphone holding a
            // session of 42 is left alone because its data flow differs.
            var closedProcessIdSessions = deviceSessions.Value.Where(c => c.ProcessId == openedProcessId);
            if (!closedProcessIdSessions.Any())
            {
                return;
            }

            try
            {
                if (HaveSameDataflow(openedDeviceId, deviceId))
                {
                    foreach (AudioSession session in closedProcessIdSessions)
                    {
                        if (session.State == AudioSessionState.Active)
                        {
                            SessionClosed?.Invoke(this, new AudioSessionEventArgs(deviceId, session));
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns false when either device is unknown or has no data flow, so such devices never
        /// get SessionClosed.
        /// </summary>
        private bool HaveSameDataflow(string openedDeviceId, string deviceId)
        {
            var openedDeviceDataflow = _audioDevicesInformationService.GetAudioDevice(openedDeviceId)?.DataFlow;
            var deviceDataflow = _audioDevicesInformationService.GetAudioDevice(deviceId)?.DataFlow;
            if (openedDeviceDataflow is not null && deviceDataflow is not null)
            {
                return openedDeviceDataflow == deviceDataflow;
            }
            return false;
        }
    }
}
