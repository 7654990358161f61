/*
 * Keeps at most one audio player per device role. The player is created on the first sample
 * assigned to that role, and play, pause and stop calls for the role are routed to it.
 * SetAudioSample first resolves the role to an active render device through the device information
 * service. It then resolves that device's ID through the device enumerator before asking the
 * factory for a player. Each player's stopped event feeds a shared handler that restarts looping
 * players. Queries for a role that has no player return false, zero or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSample;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.AudioSamples;
using QuaraTix.Services.AudioSamplePlayer.AudioPlayer;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.AudioSamplePlayer;

namespace QuaraTix.Services.AudioSamplePlayer
{
    public class PlayerManager : IPlayerManager, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IMMDeviceEnumerator _deviceEnumerator;
        private readonly IPlayerFactory _playerFactory;

        /// <summary>
        /// Keyed by role, so each role maps to one player; entries are added or replaced but never
        /// removed until disposal clears them all.
        /// </summary>
        private readonly Dictionary<DeviceRole, IPlayer> _players = new Dictionary<DeviceRole, IPlayer>();

        private bool _disposed;

        public PlayerManager(ILogger logger, IAudioDevicesInformationService audioDevicesinformationService, IMMDeviceEnumerator deviceEnumerator, IPlayerFactory playerFactory)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _audioDevicesInformationService = audioDevicesinformationService ?? throw new ArgumentNullException(nameof(audioDevicesinformationService));
            _deviceEnumerator = deviceEnumerator ?? throw new ArgumentNullException(nameof(deviceEnumerator));
            _playerFactory = playerFactory ?? throw new ArgumentNullException(nameof(playerFactory));
        }

        // Only used for testing
        public PlayerManager(IPlayer testGamePlayer, IAudioDevicesInformationService audioDevicesinformationService, IMMDeviceEnumerator deviceEnumerator)
        {
            // The Game player is seeded and subscribed here directly, because SetAudioSample's
            // creation path is bypassed.
            _players.Add(DeviceRole.Game, testGamePlayer);
            _audioDevicesInformationService = audioDevicesinformationService;
            _deviceEnumerator = deviceEnumerator;
            _players[DeviceRole.Game].AudioPlayerStopped += OnPlaybackStopped;
        }

        public bool IsPlaying(DeviceRole deviceRole)
        {
            return IsPlaying(GetPlayer(deviceRole));
        }

        /// <summary>
        /// A missing player counts as not playing, so callers can query roles that have never had a
        /// sample set.
        /// </summary>
        private static bool IsPlaying(IPlayer player)
        {
            if (player == null)
            {
                return false;
            }

            return player.GetPlaybackState() == NAudio.Wave.PlaybackState.Playing;
        }

        public TimeSpan GetPlayedDuration(DeviceRole deviceRole)
        {
            return GetPlayer(deviceRole)?.GetPlayedDuration() ?? TimeSpan.Zero;
        }

        /// <summary>
        /// returns the intialised sample for a device role
        /// </summary>
        public AudioSample GetSample(DeviceRole deviceRole)
        {
            return GetPlayer(deviceRole)?.Sample;
        }

        /// <summary>
        /// Sets the sample that the player will play
        /// </summary>
        public void SetAudioSample(DeviceRole deviceRole, AudioSample sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            // Only active render devices are searched, and the first one whose role matches is
            // taken, so any later device with the same role is ignored.
            var outputDevice = _audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Render, State.Active, true, false).FirstOrDefault(x => x.Role == deviceRole);

            if (outputDevice == null)
            {
                throw new ArgumentException($"Cannot find an active vad for role: {deviceRole}", nameof(deviceRole));
            }

            // The ID must also resolve through the enumerator; the object it returns, not the
            // listed device, is what the factory receives.
            var deviceIdFromCompare = _deviceEnumerator.GetDevice(outputDevice.ID);

            if (deviceIdFromCompare == null)
            {
                throw new ArgumentException($"Cannot find vad device in device list, for role: {deviceRole}", nameof(deviceRole));
            }

            var currentPlayer = GetPlayer(deviceRole);

            if (currentPlayer == null)
            {
                // The first sample for a role goes into the factory call, so a new player starts
                // with its sample but is not started.
                currentPlayer = _playerFactory.GetPlayer(deviceIdFromCompare, deviceRole, sample);

                currentPlayer.AudioPlayerStopped += OnPlaybackStopped;

                _players[deviceRole] = currentPlayer;
                return;
            }

            // The state is captured before Stop so that swapping samples keeps the playing state.
            // A playing player goes through Stop, the new sample, then Play. A paused or stopped
            // one ends up stopped with the new sample.
            var playing = IsPlaying(currentPlayer);

            currentPlayer.Stop();

            currentPlayer.Sample = sample;

            if (playing)
            {
                currentPlayer.Play();
            }
        }

        public void Play(DeviceRole deviceRole)
        {
            GetPlayer(deviceRole)?.Play();
        }

        public void Pause(DeviceRole deviceRole)
        {
            GetPlayer(deviceRole)?.Pause();
        }

        public void Stop(DeviceRole deviceRole)
        {
            GetPlayer(deviceRole)?.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls no-ops; players are disposed only on the
        /// disposing path reached from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var kvp in _players)
                    {
                        kvp.Value.Dispose();
                    }

                    _players.Clear();
                }

                _disposed = true;
            }
        }

        private IPlayer GetPlayer(DeviceRole deviceRole)
        {
            return _players.TryGetValue(deviceRole, out var player) ? player : null;
        }

        private void OnPlaybackStopped(object sender, AudioPlayerStoppedEventArgs e)
        {
            // The player is looked up by the role carried in the event arguments rather than by
            // the sender.
            var player = GetPlayer(e.DeviceRole);

            if (player == null)
            {
                _logger.Warning("Playback stopped received from unknown audio player");
                return;
            }

            // Restarting on every stop event is what makes loop mode repeat the sample.
            if (player.LoopMode)
            {
                player.Play();
            }
        }
    }
}
