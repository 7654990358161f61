/*
 * Measures usage of virtual audio devices as a session count and an accumulated active duration
 * per device, and writes both to a usage repository. Each tracked device id maps to a TimerItem
 * holding a Stopwatch, and to a list of session ids seen since the last flush. Start must run
 * first: it subscribes to session events, creates timers for the devices already present and
 * starts those with live qualifying sessions. An opened session starts its device's stopwatch and
 * records its id. Closing the last qualifying session stops the stopwatch and persists the totals
 * if long enough, and Stop flushes whatever is still pending and saves.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.VadUsagesSettingsRepository;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QuaraTix.Services.Services;

public class VadUsageMonitoringService : IVadUsageMonitoringService
{
    public static TimeSpan DefaultMinSessionDuration => TimeSpan.FromSeconds(5);

    private readonly IVadUsagesSettingsRepository _vadUsagesSettingsRepository;
    private readonly IAudioSessionService _audioSessionService;
    private readonly ILogger _logger;
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;

    private readonly TimeSpan _minSessionDuration;
    /// <summary>
    /// Compared with the session's process name after ToUpperInvariant, so entries must be upper
    /// case to match.
    /// </summary>
    private readonly List<string> _excludedProcessNames = [
        "STEELSERIESSONAR",
        "AUDIODG",
    ];

    private readonly Dictionary<string, TimerItem> _timers = [];
    /// <summary>
    /// Keyed by device id; holds the distinct session ids recorded since the last flush, and its
    /// Count is the session count written to the repository.
    /// </summary>
    private readonly Dictionary<string, List<string>> _sessionCount = [];
    private readonly object _timerListMutex = new();

    private bool _started;

    public VadUsageMonitoringService(
        IVadUsagesSettingsRepository vadUsagesSettingsRepository,
        IAudioSessionService audioSessionService,
        ILogger logger,
        IAudioDevicesInformationService audioDevicesInformationService,
        TimeSpan minSessionDuration)
    {
        _vadUsagesSettingsRepository = vadUsagesSettingsRepository ?? throw new ArgumentNullException(nameof(vadUsagesSettingsRepository));
        _audioSessionService = audioSessionService ?? throw new ArgumentNullException(nameof(audioSessionService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _minSessionDuration = minSessionDuration;
    }

    /// <inheritdoc/>
    public void Start()
    {
        using (_logger.TimeAnalysis())
        {
            // start only if it is not already started
            if (!_started)
            {
                // subscribe to session events
                _audioSessionService.SessionOpened += OnSessionOpened;
                _audioSessionService.SessionClosed += OnSessionClosed;

                // get inactive vad devices
                var devicesAudioSessions = _audioSessionService.GetDevicesAudioSessions(true, false);

                if (!devicesAudioSessions.Any())
                {
                    // With no devices this returns before _started is set, so Stop skips its
                    // unsubscribe and flush block.
                    return;
                }

                // get current session for the above vads
                // we ignore classic devices because sonar doesn't have control on it
                var sonarDevices = devicesAudioSessions
                    .Where(vadSession => vadSession.Key.DataFlow == DeviceDataFlow.All ? vadSession.Key.Role != DeviceRole.Aux : true)
                    .ToDictionary(x => x.Key, x => x.Value);

                // Devices with DataFlow All and role Aux were filtered out above; each remaining
                // device gets a fresh timer and a session list reset to the ids of its currently
                // active qualifying sessions.
                foreach (var vad in sonarDevices.Keys)
                {
                    // add timers for devices
                    _ = AddNewTimer(vad);

                    // get current sessions for the above vads
                    var sessions = GetActiveAudioSessions(sonarDevices[vad]);

                    // change vad session array to current sessions list
                    _sessionCount[vad.ID] = sessions.Select(x => x.Id).ToList();

                    // The stopwatch starts only when a qualifying session is already active, so
                    // sessions already running are timed from Start onward.
                    if (sessions.Any())
                    {
                        // start timers for appropriate vads
                        _timers[vad.ID].Timer.Start();
                    }
                }

                _started = true;
            }
        }
    }

    /// <inheritdoc/>
    public void Stop()
    {
        using (_logger.TimeAnalysis())
        {
            if (_started)
            {
                // dispose timers and update database if any session is open on vads

                // unsubscribe from session events
                _audioSessionService.SessionClosed -= OnSessionClosed;
                _audioSessionService.SessionOpened -= OnSessionOpened;

                // No minimum duration applies here: each timer's session count and elapsed time,
                // including any interval still running, is added, then Reset stops and zeroes the
                // stopwatch. A failure on one device is logged and the loop continues.
                foreach (var item in _timers.Values)
                {
                    try
                    {
                        _vadUsagesSettingsRepository.IncrementCount(item.Device.Role, item.Device.DataFlow, _sessionCount[item.Device.ID].Count);
                        _sessionCount[item.Device.ID].Clear();

                        _vadUsagesSettingsRepository.IncrementDuration(item.Device.Role, item.Device.DataFlow, item.Timer.Elapsed);
                        item.Timer.Reset();
                    }
                    catch (Exception exception)
                    {
                        _logger.Warning(exception, $"Unable to cache usage values for {item.Device.Role} VAD");
                    }
                }
            }

            // Save runs even when the service was never started.
            _vadUsagesSettingsRepository.Save();
        }
    }

    private void OnSessionClosed(object sender, AudioSessionEventArgs e)
    {
        // An unknown device id yields a default TimerItem with null Device and Timer; the Validate
        // check fails first, so the null Timer is never touched.
        TimerItem timerItem = GetTimerItemFromDevice(e.DeviceId);
        // IsLastActiveSession re-queries the device, so the stopwatch keeps running while any
        // other qualifying session on it is still active.
        if (Validate(timerItem.Device) &&
            Validate(e.AudioSession) &&
            IsLastActiveSession(timerItem.Device))
        {
            timerItem.Timer.Stop();

            // Strictly greater than the minimum: with a 5 second minimum, a use of 4 or exactly 5
            // seconds is not persisted. The reset and list clear below run either way, so that
            // usage is discarded.
            if (timerItem.Timer.Elapsed > _minSessionDuration)
            {
                try
                {
                    _vadUsagesSettingsRepository.IncrementCount(timerItem.Device.Role, timerItem.Device.DataFlow, _sessionCount[timerItem.Device.ID].Count);
                    _vadUsagesSettingsRepository.IncrementDuration(timerItem.Device.Role, timerItem.Device.DataFlow, timerItem.Timer.Elapsed);
                    _vadUsagesSettingsRepository.Save();
                }
                catch (Exception exception)
                {
                    _logger.Warning(exception, $"Unabled to save usage in db on last session closed for {timerItem.Device.Role} VAD.");
                }
            }

            timerItem.Timer.Reset();
            _sessionCount[timerItem.Device.ID].Clear();
        }
    }

    private void OnSessionOpened(object sender, AudioSessionEventArgs e)
    {
        if (e is not null)
        {
            var timerItem = GetTimerItemFromDevice(e.DeviceId);
            // A device first seen after Start gets its timer here; if it is not an active virtual
            // device the default item comes back and Validate rejects the event.
            if (timerItem.Device is null)
            {
                timerItem = CreateTimerForSonarEndpoint(e.DeviceId);
            }

            // A repeated open for an id already listed is ignored. Starting a running Stopwatch
            // has no effect, so overlapping sessions on one device add their shared span only
            // once.
            if (Validate(timerItem.Device) &&
                Validate(e.AudioSession) &&
                !_sessionCount[timerItem.Device.ID].Contains(e.AudioSession.Id))
            {
                timerItem.Timer.Start();
                _sessionCount[timerItem.Device.ID].Add(e.AudioSession.Id);
            }
        }
    }

    private static bool Validate(AudioDevice device)
    {
        return device is not null;
    }

    private bool Validate(QuaraTix.Models.DeviceRouting.AudioSession audioSession)
    {
        // System sounds and the excluded processes are never counted, for opens, closes and the
        // active-session check alike.
        return audioSession.IsSystemSound ? false : !_excludedProcessNames.Contains(audioSession.ProcessName.ToUpperInvariant());
    }

    private bool IsLastActiveSession(AudioDevice vad)
    {
        return !GetActiveAudioSessions(_audioSessionService.GetDeviceAudioSessions(vad.ID)).Any();
    }

    private IEnumerable<QuaraTix.Models.DeviceRouting.AudioSession> GetActiveAudioSessions(IEnumerable<QuaraTix.Models.DeviceRouting.AudioSession> audioSessions)
    {
        return audioSessions
            .Where(audioSession => Validate(audioSession) && audioSession.State == QuaraTix.Models.DeviceRouting.AudioSessionState.Active);
    }

    private TimerItem GetTimerItemFromDevice(string id)
    {
        lock (_timerListMutex)
        {
            // On a miss, TryGetValue leaves timerItem at its default, which callers detect through
            // a null Device.
            _ = _timers.TryGetValue(id, out TimerItem timerItem);
            return timerItem;
        }
    }

    /// <summary>
    /// Creates a listening port timer item for sonar VAD device
    /// </summary>
    private TimerItem CreateTimerForSonarEndpoint(string id)
    {
        // We use default if we can't create the item
        var item = default(TimerItem);

        // Executed if sonar vad device is being opened for the first time after usage measuring started
        var vad = _audioDevicesInformationService.GetActiveAudioDevice(id);

        if (vad is not null && (vad?.IsVad ?? false))
        {
            // Creating timer
            item = AddNewTimer(vad);

            // Creating session count list for VAD device
            _sessionCount[id] = [];
        }
        return item;
    }

    private TimerItem AddNewTimer(AudioDevice device)
    {
        lock (_timerListMutex)
        {
            // Replaces any existing entry for the id with a new, stopped Stopwatch, discarding the
            // old elapsed time.
            _timers[device.ID] = new()
            {
                Device = device,
                Timer = new Stopwatch()
            };

            return _timers[device.ID];
        }
    }

    /// <summary>
    /// As a struct, each lookup returns a copy, but the copy holds the same Stopwatch reference, so
    /// Start, Stop and Reset on it act on the stored timer.
    /// </summary>
    internal struct TimerItem
    {
        public AudioDevice Device;
        public Stopwatch Timer;
    }
}
