namespace QuaraTix.Services.AudioSamplePlayer.PlayerManager
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using QuaraTix.Models.AudioSettings;
  using QuaraTix.Services.AudioSamplePlayer.AudioPlayer;
  using QuaraTix.Services.AudioSamplePlayer.VLC;
  using QuaraTix.Services.AudioSamples;
  using QuaraTix.Services.Interfaces;

  /// <summary>
  /// Implementation of <see cref="IPlayerManager"/>
  /// </summary>
  public class PlayerManager : IPlayerManager
  {
    /// <summary>
    /// Holds at most one player per role. A player is created lazily by SetAudioSample and owned by
    /// this manager until Dispose.
    /// </summary>
    private readonly Dictionary<DeviceRole, IPlayer> _players = [];
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;
    private readonly IVlcLib _libvlc;
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of <see cref="PlayerManager"/> class
    /// </summary>
    /// <param name="audioDevicesinformationService">Audio devices information service</param>
    public PlayerManager(IAudioDevicesInformationService audioDevicesinformationService, IVlcLib libvlc)
    {
      _audioDevicesInformationService = audioDevicesinformationService ?? throw new ArgumentNullException(nameof(audioDevicesinformationService));
      _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
    }


    /// <summary>
    /// Initializes a new instance of <see cref="PlayerManager"/> class
    /// </summary>
    /// <param name="testGamePlayer">A test game player to inject</param>
    /// <param name="audioDevicesInformationService">Audio devices information service</param>
    [IoC.Attributes.TestOnlyConstructor("?")]
    public PlayerManager(IPlayer testGamePlayer, IAudioDevicesInformationService audioDevicesInformationService, IVlcLib libvlc)
    {
      _players.Add(DeviceRole.Game, testGamePlayer);
      _audioDevicesInformationService = audioDevicesInformationService;
      _libvlc = libvlc;
    }

    /// <summary>
    /// <see cref="IPlayerManager.IsPlaying(DeviceRole)"/>
    /// </summary>
    public bool IsPlaying(DeviceRole deviceRole)
    {
      // A role with no player counts as not playing.
      return IsPlaying(GetPlayer(deviceRole));
    }

    private static bool IsPlaying(IPlayer player)
    {
      if (player == null)
        return false;

      return player.GetPlaybackState() == PlaybackState.Playing;
    }

    /// <summary>
    /// Retrieves the current duration of played audio sample according the device role
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    /// <returns>Played audio sample duration</returns>
    public TimeSpan GetPlayedDuration(DeviceRole deviceRole)
    {
      var player = GetPlayer(deviceRole);
      // Zero is returned when no player exists for the role.
      return player?.GetPlayedDuration() ?? TimeSpan.Zero;
    }

    /// <summary>
    /// Retrieves the audio sample associated to the device's player
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    /// <returns>The player's associated audio sample</returns>
    public AudioSampleFile GetSample(DeviceRole deviceRole)
    {
      var player = GetPlayer(deviceRole);
      return player?.Sample;
    }

    /// <summary>
    /// <see cref="IPlayerManager.SetAudioSample(DeviceRole, AudioSampleFile)"/>
    /// </summary>

    public void SetAudioSample(DeviceRole deviceRole, AudioSampleFile sample)
    {
      ArgumentNullException.ThrowIfNull(sample, nameof(sample));

      // The device is looked up on every call, but it is only used when a new player is created;
      // an existing player keeps the device it was built with. The lookup throws if no active
      // render device has this role, even when a player already exists.
      var device = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, State.Active, onlyWindows: true).FirstOrDefault(x => x.Role == deviceRole) ?? throw new ArgumentException($"Cannot find an active vad for role: {deviceRole}", nameof(deviceRole));
      var player = GetPlayer(deviceRole);

      if (player == null)
      {
        player = new Player(_libvlc, sample, device);
        _players[deviceRole] = player;
      }
      else
      {
        // Stop disposes the underlying VLC player, so the earlier state is captured first and
        // playback restarts with the new sample only if it was playing before.
        var playing = IsPlaying(player);

        player.Stop();
        player.Sample = sample;

        if (playing)
        {
          player.Play();
        }
      }
    }

    /// <summary>
    /// <see cref="IPlayerManager.Play(DeviceRole)"/>
    /// </summary>
    public void Play(DeviceRole deviceRole)
    {
      var player = GetPlayer(deviceRole);
      player?.Play();
    }

    /// <summary>
    /// <see cref="IPlayerManager.Pause(DeviceRole)"/>
    /// </summary>
    public void Pause(DeviceRole deviceRole)
    {
      var player = GetPlayer(deviceRole);
      player?.Pause();
    }

    /// <summary>
    /// <see cref="IPlayerManager.Stop(DeviceRole)"/>
    /// </summary>
    public void Stop(DeviceRole deviceRole)
    {
      var player = GetPlayer(deviceRole);
      player?.Stop();
    }

    /// <summary>
    /// <see cref="IPlayerManager.Dispose()"/>
    /// </summary>
    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Implementation of <see cref="IDisposable"/> pattern
    /// </summary>
    /// <param name="disposing"><see cref="IDisposable"/> flag</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!this._disposed)
      {
        if (disposing)
        {
          foreach (var player in _players)
          {
            // Each owned player is disposed before the map is cleared, so nothing is released
            // twice.
            player.Value.Dispose();
          }

          _players.Clear();
        }

        this._disposed = true;
      }
    }

    private IPlayer GetPlayer(DeviceRole deviceRole)
    {
      if (_players.TryGetValue(deviceRole, out var player))
      {
        return player;
      }

      return null;
    }
  }
}
