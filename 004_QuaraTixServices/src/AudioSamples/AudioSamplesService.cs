/*
 * Coordinates sample playback per device role with microphone recording. PlayPause and Stop run
 * under one lock: they read the player manager's current sample and playing state, drive the
 * player manager, then return the sample list with the playing flag worked out again by
 * GetSamples. The ChatCapture role has extra rules: playing it ends any mic recording and turns on
 * the redirection service's mic-player flag, and pausing or stopping it turns the flag off. Every
 * pause or stop reports the played duration to analytics, and Stop can also push a stopped event
 * to the websocket client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Players.Managers;
using QuaraTix.Services.AudioSamples.Recorders;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Redirections;
using QuaraTix.Models.Analytics;

namespace QuaraTix.Services.AudioSamples
{
    public class AudioSamplesService : IAudioSamplesService
    {
        /// <summary>
        /// Event name pushed to the websocket client when Stop is called with notifyClient set.
        /// </summary>
        private const string SonarEventPlayerStopped = "SONAR_EVENT_PLAYER_STOPPED";
        readonly ILogger _logger;
        readonly IAnalyticsService _analyticsService;
        readonly IWebSocketConnectionManager _webSocketConnectionManager;
        readonly IAudioSampleProvider _audioSamples;
        readonly IPlayerManager _playerManager;
        readonly IMicRecorder _micRecorder;
        readonly IRedirectionService _redirectionService;
        /// <summary>
        /// Makes the read of the current sample and playing state, and the play, pause or stop that
        /// follows, happen as one step in PlayPause and Stop; GetSamples does not take it.
        /// </summary>
        readonly object _stateLock = new();

        public AudioSamplesService(ILogger logger,
                                   IAnalyticsService analyticsService,
                                   IWebSocketConnectionManager webSocketConnectionManager,
                                   IAudioSampleProvider audioSamples,
                                   IPlayerManager playerManager,
                                   IMicRecorder micRecorder,
                                   IRedirectionService redirectionService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _audioSamples = audioSamples ?? throw new ArgumentNullException(nameof(audioSamples));
            _playerManager = playerManager ?? throw new ArgumentNullException(nameof(playerManager));
            _micRecorder = micRecorder ?? throw new ArgumentNullException(nameof(micRecorder));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        }

        public bool IsRecording => _micRecorder.IsRecording;

        public IEnumerable<AudioSample> GetSamples(DeviceRole deviceRole)
        {
            string? playingSampleId;
            using (_logger.TimeAnalysis())
            {
                // Only a sample that is actually playing counts. A loaded but paused sample yields
                // null, so every entry is flagged as not playing.
                playingSampleId = _playerManager.IsPlaying(deviceRole) ? _playerManager.GetSample(deviceRole)?.Id : null;
                // The provider's list is fetched now, but the projection runs when the caller
                // enumerates, possibly after PlayPause has released the lock; the playing id is
                // already fixed at that point.
                return _audioSamples.GetSamples(deviceRole).Select(s => new AudioSample(s.Role, s.Id, playingSampleId == s.Id));
            }
        }

        public IEnumerable<AudioSample> PlayPause(DeviceRole deviceRole, string sampleId)
        {
            // An empty id is rejected as well as null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentNullException(nameof(sampleId));
            }

            lock (_stateLock)
            {
                using (_logger.TimeAnalysis())
                {
                    var currentSample = _playerManager.GetSample(deviceRole);
                    var isCurrent = sampleId == currentSample?.Id;
                    var isPlaying = _playerManager.IsPlaying(deviceRole);
                    // Same sample: toggle between pause and resume without reloading. Different
                    // sample: stop whatever plays, then load and play the new one. Example: with
                    // 'a' playing, PlayPause('b') stops 'a', loads 'b' and plays it.
                    if (isCurrent)
                    {
                        if (isPlaying)
                        {
                            Pause(deviceRole);
                        }
                        else
                        {
                            Play(deviceRole);
                        }
                    }
                    else
                    {
                        if (isPlaying)
                        {
                            // Stop takes the same lock again, which works because C# Monitor locks
                            // are re-entrant on the owning thread. The client is not notified on
                            // this path.
                            Stop(deviceRole);
                        }
                        // A different sample is loaded and played even when nothing was playing
                        // before.
                        Play(deviceRole, sampleId);
                    }
                    return GetSamples(deviceRole);
                }
            }
        }

        public IEnumerable<AudioSample> Stop(DeviceRole deviceRole)
        {
            return Stop(deviceRole, false);
        }

        public IEnumerable<AudioSample> Stop(DeviceRole deviceRole, bool notifyClient)
        {
            lock (_stateLock)
            {
                using (_logger.TimeAnalysis())
                {
                    // Read before stopping, so the result names the sample that was loaded, if
                    // there was one.
                    var currentAudioSample = _playerManager.GetSample(deviceRole);
                    _playerManager.Stop(deviceRole);

                    // The duration is reported even when nothing was playing, using whatever value
                    // the player manager returns.
                    TrackPlayedDuration(deviceRole, _playerManager.GetPlayedDuration(deviceRole));
                    if (notifyClient)
                    {
                        SendPlaybackStoppedEventToClient(deviceRole);
                    }
                    // Turns off the mic-player redirection that Play switched on for this role.
                    if (deviceRole == DeviceRole.ChatCapture)
                    {
                        _redirectionService.IsMicPlayerEnabled = false;
                    }
                    // Returns at most one entry, always marked not playing, and an empty sequence
                    // when no sample was loaded.
                    return currentAudioSample is null ? Enumerable.Empty<AudioSample>() : new List<AudioSample>() { new AudioSample(currentAudioSample.Role, currentAudioSample.Id, false) };
                }
            }
        }

        public bool StartRecord()
        {
            using (_logger.TimeAnalysis())
            {
                // Chat-capture playback is stopped first, with a client notification, so the mic
                // player and the recorder never run together; Play does the reverse by ending the
                // recording.
                Stop(DeviceRole.ChatCapture, notifyClient: true);
                return _micRecorder.StartRecord();
            }
        }

        public void StopRecord()
        {
            using (_logger.TimeAnalysis())
            {
                _micRecorder.StopRecord();
            }
        }

        void Play(DeviceRole deviceRole, string sampleId)
        {
            // The sample is looked up by role and id in the provider and loaded into the player
            // manager before playback starts.
            var audioSample = _audioSamples.GetSample(deviceRole, sampleId);
            _playerManager.SetAudioSample(deviceRole, audioSample);

            Play(deviceRole);
        }

        void Play(DeviceRole deviceRole)
        {
            if (deviceRole == DeviceRole.ChatCapture)
            {
                // Recording and chat-capture playback exclude each other: starting this playback
                // ends a recording, which sends its own stopped event, and then enables mic-player
                // redirection.
                StopRecord();
                _redirectionService.IsMicPlayerEnabled = true;
            }
            _playerManager.Play(deviceRole);
        }

        void Pause(DeviceRole deviceRole)
        {
            _playerManager.Pause(deviceRole);
            // A pause reports the played duration in the same way Stop does.
            TrackPlayedDuration(deviceRole, _playerManager.GetPlayedDuration(deviceRole));
            if (deviceRole == DeviceRole.ChatCapture)
            {
                _redirectionService.IsMicPlayerEnabled = false;
            }
        }

        /// <summary>
        /// Analytics failures are logged at debug level and never rethrown, so playback changes go
        /// ahead anyway.
        /// </summary>
        private void TrackPlayedDuration(DeviceRole deviceRole, TimeSpan playedDuration)
        {
            try
            {
                var analyticsEvent = AnalyticsEvent.CreateAudioSamplePlayerPlayedDurationEvent(deviceRole, playedDuration);
                _analyticsService.Track(analyticsEvent);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, $"There was an error trying to send played duration analytics event for {deviceRole} vad");
                return;
            }
        }

        private void SendPlaybackStoppedEventToClient(DeviceRole deviceRole)
        {
            // Data carries the role so the client can tell which player stopped.
            var webSocketEvent = new WebSocketEvent()
            {
                Event = SonarEventPlayerStopped,
                Data = deviceRole
            };
            // Serialisation or send failures are logged and swallowed, so Stop still returns its
            // result.
            try
            {
                string jsonString = JsonConvert.SerializeObject(webSocketEvent);
                _webSocketConnectionManager.SendMessage(jsonString);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send recording time elasped notification event to the frontend");
            }
        }
    }
}
