/*
 * Plays audio samples per DeviceRole through the player manager, taking the catalog from the
 * sample provider. It reports played time to analytics whenever playback is paused or stopped. MIC
 * playback is coordinated with mic monitoring: playing a MIC sample stops recording and turns on
 * mic redirection, and StartRecord does the reverse, stopping MIC playback and notifying clients.
 * PlayPause and Stop share _stateLock. Most public operations return the role's sample list so
 * callers can refresh their view.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamplePlayer.PlayerManager;
using QuaraTix.Services.AudioSamples;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Models;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.Services
{
    public class AudioSamplesService : IAudioSamplesService
    {
        private const string SonarEventPlayerStopped = "SONAR_EVENT_PLAYER_STOPPED";

        private readonly ILogger _logger;
        private readonly IAnalyticsService _analyticsService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IAudioSampleProvider _audioSamples;
        private readonly IPlayerManager _playerManager;
        private readonly IMicMonitoringService _micMonitoringService;
        private readonly IRedirectionService _redirectionService;

        /// <summary>
        /// Serializes PlayPause and Stop. C# lock is reentrant, so PlayPause calling Stop on the
        /// same thread does not deadlock. Play, Pause and StopRecord do not take the lock
        /// themselves.
        /// </summary>
        private readonly object _stateLock = new object();

        public AudioSamplesService(ILogger logger, 
            IAnalyticsService analyticsService, 
            IWebSocketConnectionManager webSocketConnectionManager,
            IAudioSampleProvider audioSamples,
            IPlayerManager playerManager,
            IMicMonitoringService micMonitoringService,
            IRedirectionService redirectionService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _audioSamples = audioSamples ?? throw new ArgumentNullException(nameof(audioSamples));
            _playerManager = playerManager ?? throw new ArgumentNullException(nameof(playerManager));
            _micMonitoringService = micMonitoringService ?? throw new ArgumentNullException(nameof(micMonitoringService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        }

        public bool IsRecording => _micMonitoringService.IsRecording;

        /// <summary>
        /// A sample is marked only when the player is actually playing, so a paused sample shows as
        /// not playing. The playing ID is read immediately, but the Select runs lazily when the
        /// caller enumerates the result.
        /// </summary>
        public IEnumerable<AudioSample> GetSamples(DeviceRole deviceRole)
        {
            using (_logger.TimeAnalysis())
            {
                var playingSampleId = _playerManager.IsPlaying(deviceRole) ? _playerManager.GetSample(deviceRole)?.Id : null;

                return _audioSamples.GetSamples(deviceRole)
                    .Select(s => new AudioSample(s.Role, s.Id, playingSampleId == s.Id));
            }
        }

        /// <summary>
        /// Null and empty IDs both throw ArgumentNullException. With the loaded sample selected, it
        /// toggles pause or play. With a different sample, it stops any current playback and then
        /// loads and plays the new one.
        /// </summary>
        public IEnumerable<AudioSample> PlayPause(DeviceRole deviceRole, string sampleId)
        {
            if (string.IsNullOrEmpty(sampleId))
            {
                throw new ArgumentNullException(nameof(sampleId));
            }

            lock (_stateLock)
            {
                using (_logger.TimeAnalysis())
                {
                    var vadSample = _playerManager.GetSample(deviceRole);
                    var isSameSongSelected = sampleId == vadSample?.Id;
                    var isPlaying = _playerManager.IsPlaying(deviceRole);
                    if (isSameSongSelected)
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
                        // Stopping first sends analytics for the old sample's played time before
                        // the player switches samples.
                        if(isPlaying) 
                        { 
                            Stop(deviceRole); 
                        }
                        Play(deviceRole, sampleId);
                    }

                    return GetSamples(deviceRole);
                }
            }
        }

        /// <summary>
        /// Stops without sending the player-stopped event to clients.
        /// </summary>
        public IEnumerable<AudioSample> Stop(DeviceRole deviceRole)
        {
            return Stop(deviceRole, false);
        }

        /// <summary>
        /// The sample is read before stopping so it can be returned marked as not playing. If
        /// nothing was loaded, an empty sequence is returned. Duration is read after Stop, so
        /// analytics get the final played time.
        /// </summary>
        public IEnumerable<AudioSample> Stop(DeviceRole deviceRole, bool notifyClient)
        {
            lock (_stateLock)
            {
                using (_logger.TimeAnalysis())
                {
                    var playedSample = _playerManager.GetSample(deviceRole);

                    _playerManager.Stop(deviceRole);

                    TrackPlayedDuration(deviceRole, _playerManager.GetPlayedDuration(deviceRole));

                    if (notifyClient)
                    {
                        SendPlaybackStoppedEventToClient(deviceRole);
                    }

                    // Playing a MIC sample sets redirection on, so every stop turns it back off.
                    if (deviceRole == DeviceRole.MIC)
                    {
                        _redirectionService.IsMicPlayerEnabled = false;
                    }

                    return playedSample == null
                        ? Enumerable.Empty<AudioSample>()
                        : new List<AudioSample>()
                        {
                            new AudioSample(playedSample.Role, playedSample.Id, false)
                        };
                }
            }
        }

        /// <summary>
        /// Stops MIC playback with client notification so the frontend learns playback ended, then
        /// returns the mic monitoring service's start result.
        /// </summary>
        public bool StartRecord()
        {
            using (_logger.TimeAnalysis())
            {
                Stop(DeviceRole.MIC, true);

                return _micMonitoringService.StartRecord();
            }
        }

        public void StopRecord()
        {
            using (_logger.TimeAnalysis())
            {
                _micMonitoringService.StopRecord();
            }
        }

        /// <summary>
        /// Loads the chosen sample into the player for this role before starting playback.
        /// </summary>
        private void Play(DeviceRole deviceRole, string sampleId)
        {
            _playerManager.SetAudioSample(deviceRole, _audioSamples.GetSample(deviceRole, sampleId));
            Play(deviceRole);
        }

        private void Play(DeviceRole deviceRole)
        {
            // micmon rendering needs to be done with mic vad playback 
            if (deviceRole == DeviceRole.MIC)
            {
                StopRecord();
                _redirectionService.IsMicPlayerEnabled = true;
            }

            _playerManager.Play(deviceRole);
        }

        /// <summary>
        /// Pausing also reports played duration, so pause-then-stop sends two analytics events for
        /// one sample.
        /// </summary>
        private void Pause(DeviceRole deviceRole)
        {
            _playerManager.Pause(deviceRole);

            TrackPlayedDuration(deviceRole, _playerManager.GetPlayedDuration(deviceRole));

            if (deviceRole == DeviceRole.MIC)
            {
                _redirectionService.IsMicPlayerEnabled = false;
            }
        }

        /// <summary>
        /// Analytics failures are logged at debug level only and never interrupt playback control.
        /// </summary>
        private void TrackPlayedDuration(DeviceRole deviceRole, TimeSpan playedDuration)
        {
            try
            {
                _analyticsService.Track(
                    AnalyticsEvent.CreateAudioSamplePlayerPlayedDurationEvent(deviceRole, playedDuration));
            }
            catch (Exception exc)
            {
                _logger.Debug(exc,$"There was an error trying to send played duration analytics event for {deviceRole} vad");
            }
        }

        /// <summary>
        /// Sends SONAR_EVENT_PLAYER_STOPPED with the role as data. Serialization and send errors
        /// are logged, not thrown.
        /// </summary>
        private void SendPlaybackStoppedEventToClient(DeviceRole deviceRole)
        {
            var webSocketEvent = new WebSocketEvent()
            {
                Event = SonarEventPlayerStopped,
                Data = deviceRole
            };

            try
            {
                var jsonObject = JsonConvert.SerializeObject(webSocketEvent);
                _webSocketConnectionManager.SendMessage(jsonObject);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, $"There was an error trying to send recording time elasped notification event to the frontend");
            }
        }

    }
}
