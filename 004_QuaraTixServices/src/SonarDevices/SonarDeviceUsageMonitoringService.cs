/*
 * Measures how long, and across how many sessions, each virtual audio device is used, and adds the
 * totals to a usage repository. Start subscribes to session open and close events and seeds a
 * stopwatch and a list of session IDs per device from the sessions already present; later opens
 * create an entry for a virtual device the first time it is seen. A device's stopwatch runs while
 * it has at least one counted session, and when the last active one closes, a run longer than the
 * minimum duration adds its count and time to the repository. Stop detaches the events, flushes
 * every timer and saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSessions;
using QuaraTix.Services.SonarDevices.Repositories;

namespace QuaraTix.Services.SonarDevices
{
    public class SonarDeviceUsageMonitoringService : ISonarDeviceUsageMonitoringService
    {
        private readonly ISonarDeviceUsagesSettingsRepository _sonarDeviceUsagesSettingsRepository;
        private readonly IAudioSessionService _audioSessionService;
        private readonly ILogger _logger;
        private readonly AudioDevicesInformation.IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly TimeSpan _minSessionDuration;
        /// <summary>
        /// Process names are upper-cased before comparison, so matching ignores case; sessions from
        /// these processes are never counted.
        /// </summary>
        private readonly List<string> _excludedProcessNames = new() { "STEELSERIESSONAR", "AUDIODG" };
        /// <summary>
        /// Keyed by device ID; reads and writes of this dictionary go through _timerListMutex.
        /// </summary>
        private readonly Dictionary<string, TimerItem> _timers = new();
        /// <summary>
        /// Session IDs counted per device since the last flush; the list's Count is what the
        /// repository receives as the number of sessions.
        /// </summary>
        private readonly Dictionary<string, List<string>> _sessionCount = new();
        private readonly object _timerListMutex = new();

        /// <summary>
        /// Keeps a second Start from subscribing again; Stop only unsubscribes and flushes when
        /// this is set, but saves in either case.
        /// </summary>
        private bool _started;

        public static TimeSpan DefaultMinSessionDuration => TimeSpan.FromSeconds(5);

        public SonarDeviceUsageMonitoringService(
            ISonarDeviceUsagesSettingsRepository sonarDeviceUsagesSettingsRepository,
            IAudioSessionService audioSessionService,
            ILogger logger,
            AudioDevicesInformation.IAudioDevicesInformationService audioDevicesInformationService,
            TimeSpan minSessionDuration)
        {
            _sonarDeviceUsagesSettingsRepository = sonarDeviceUsagesSettingsRepository ?? throw new ArgumentNullException(nameof(sonarDeviceUsagesSettingsRepository));
            _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _minSessionDuration = minSessionDuration;
        }

        public void Start()
        {
            using var watch = _logger.TimeAnalysis();
            if (_started)
            {
                return;
            }

            _audioSessionService.SessionOpened += OnSessionOpened;
            _audioSessionService.SessionClosed += OnSessionClosed;
            var aSessions = _audioSessionService.GetDevicesAudioSessions(true, false);

            // When there are no sessions, the method returns early with events attached, and
            // timers are created as sessions open.
            if (!aSessions.Any())
            {
                _started = true;
                return;
            }

            // Capture ChatCapture devices get no timer here; every other device in the result gets
            // one, even with no active session.
            var vadSessions = aSessions
                .Where(vadSession => !(vadSession.Key.DataFlow == DeviceDataFlow.Capture && vadSession.Key.Role == DeviceRole.ChatCapture))
                .ToDictionary(x => x.Key, x => x.Value);

            foreach (var device in vadSessions.Keys)
            {
                AddNewTimer(device);
                var activeSession = GetActiveAudioSessions(vadSessions[device]);
                // Only active sessions that pass Validate are counted, and the stopwatch starts
                // only when at least one exists.
                _sessionCount[device.ID] = activeSession.Select(x => x.Id).ToList();
                if (activeSession.Any())
                {
                    _timers[device.ID].Timer.Start();
                }
            }

            _started = true;
        }

        public void Stop()
        {
            using var watch = _logger.TimeAnalysis();
            if (_started)
            {
                _audioSessionService.SessionClosed -= OnSessionClosed;
                _audioSessionService.SessionOpened -= OnSessionOpened;

                // Every timer is flushed whatever its length, unlike OnSessionClosed, which drops
                // short runs; a failure for one device is logged and the loop goes on.
                foreach (var device in _timers.Values)
                {
                    try
                    {
                        _sonarDeviceUsagesSettingsRepository.IncrementCount(device.Device.Role, device.Device.DataFlow, _sessionCount[device.Device.ID].Count);
                        _sessionCount[device.Device.ID].Clear();
                        _sonarDeviceUsagesSettingsRepository.IncrementDuration(device.Device.Role, device.Device.DataFlow, device.Timer.Elapsed);
                        device.Timer.Reset();
                    }
                    catch (Exception exc)
                    {
                        _logger.Warning(exc, $"Unable to cache usage values for {device.Device.Role} VAD");
                    }
                }
            }

            _sonarDeviceUsagesSettingsRepository.Save();
        }

        private void OnSessionClosed(object sender, Models.Events.AudioSessions.AudioSessionEventArgs e)
        {
            // An unknown ID yields a default TimerItem whose Device is null, so Validate fails and
            // nothing happens.
            var device = GetTimerItemFromDevice(e.DeviceId);
            // IsLastActiveSession queries the service again, so the stopwatch keeps running while
            // any other valid active session remains on the device.
            if (Validate(device.Device) && Validate(e.AudioSession) && IsLastActiveSession(device.Device))
            {
                device.Timer.Stop();
                // Example: with the 5-second default, a 3-second run is discarded and a 12-second
                // run adds its session count and 12 seconds; the strict comparison also discards a
                // run of exactly the minimum.
                if (device.Timer.Elapsed > _minSessionDuration)
                {
                    try
                    {
                        _sonarDeviceUsagesSettingsRepository.IncrementCount(device.Device.Role, device.Device.DataFlow, _sessionCount[device.Device.ID].Count);
                        _sonarDeviceUsagesSettingsRepository.IncrementDuration(device.Device.Role, device.Device.DataFlow, device.Timer.Elapsed);
                        _sonarDeviceUsagesSettingsRepository.Save();
                    }
                    catch (Exception exc)
                    {
                        _logger.Warning(exc, $"Unabled to save usage in db on last session closed for {device.Device.Role} VAD.");
                    }
                }
                // Reset and clear happen whether or not the run was saved, so the next session
                // starts from zero.
                device.Timer.Reset();
                _sessionCount[device.Device.ID].Clear();
            }
        }

        private void OnSessionOpened(object sender, Models.Events.AudioSessions.AudioSessionEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            var device = GetTimerItemFromDevice(e.DeviceId);

            // First session on an unknown device: an entry is created only if the ID resolves to
            // an active virtual device; otherwise Device stays null and the session is ignored.
            if (device.Device is null)
            {
                device = CreateTimerForSonarEndpoint(e.DeviceId);
            }

            // A repeated session ID is not added twice, and Stopwatch.Start on a running watch has
            // no effect, so overlapping sessions add time once per device.
            if (Validate(device.Device) && Validate(e.AudioSession) && !_sessionCount[device.Device.ID].Contains(e.AudioSession.Id))
            {
                device.Timer.Start();
                _sessionCount[device.Device.ID].Add(e.AudioSession.Id);
            }
        }

        private static bool Validate(AudioDevice device)
        {
            return device is not null;
        }

        private bool Validate(Models.DeviceRouting.AudioSession audioSession)
        {
            if (audioSession.IsSystemSound)
            {
                return false;
            }

            return !_excludedProcessNames.Contains(audioSession.ProcessName.ToUpperInvariant());
        }

        private bool IsLastActiveSession(AudioDevice vad)
        {
            var aSessions = _audioSessionService.GetDeviceAudioSessions(vad.ID);

            return !GetActiveAudioSessions(aSessions).Any();
        }

        /// <summary>
        /// Keeps sessions that Validate accepts and whose state is Active.
        /// </summary>
        private IEnumerable<Models.DeviceRouting.AudioSession> GetActiveAudioSessions(IEnumerable<Models.DeviceRouting.AudioSession> audioSessions)
        {
            return audioSessions.Where(audioSession => Validate(audioSession) && audioSession.State == Models.DeviceRouting.AudioSessionState.Active);
        }

        /// <summary>
        /// Returns default(TimerItem) for an unknown ID, which callers detect through a null
        /// Device.
        /// </summary>
        private TimerItem GetTimerItemFromDevice(string id)
        {
            lock (_timerListMutex)
            {
                _timers.TryGetValue(id, out var device);
                return device;
            }
        }

        /// <summary>
        /// Returns default(TimerItem) when the ID is not an active virtual device, and creates no
        /// session list in that case.
        /// </summary>
        private TimerItem CreateTimerForSonarEndpoint(string id)
        {
            var device = default(TimerItem);
            var vad = _audioDevicesInformationService.GetActiveAudioDevice(id);

            if (vad is not null && vad.IsVad)
            {
                device = AddNewTimer(vad);
                _sessionCount[id] = new List<string>();
            }

            return device;
        }

        /// <summary>
        /// Replaces any existing entry for the ID with a fresh, stopped stopwatch.
        /// </summary>
        private TimerItem AddNewTimer(AudioDevice device)
        {
            TimerItem newTimer;
            lock (_timerListMutex)
            {
                _timers[device.ID] = new TimerItem
                {
                    Device = device,
                    Timer = new Stopwatch()
                };

                newTimer = _timers[device.ID];
            }

            return newTimer;
        }

        /// <summary>
        /// Being a struct, callers get a copy, but Stopwatch is a reference type, so starting or
        /// resetting it through the copy changes the stored entry's timer.
        /// </summary>
        internal struct TimerItem
        {
            public AudioDevice Device;
            public Stopwatch Timer;
        }
    }
}
