/*
 * Keeps at most one audio sample player per DeviceRole. It creates each player on the first
 * SetAudioSample call for that role, bound to the active render device with the same role. Play,
 * Pause, Stop and the query methods look up the role's player: actions do nothing, and queries
 * return false, zero or null, while no player exists. Disposing the manager disposes and drops
 * every player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.IoC.Attributes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services. AudioDevicesInformation;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Vlc;

namespace QuaraTix.Services.AudioSamples.Players.Managers;

public class PlayerManager : IPlayerManager
{
  private readonly Dictionary<DeviceRole, IPlayer> _players = new();
  private readonly IAudioDevicesInformationService _audioDevicesInformationService;
  private readonly IVlcLib _libvlc;
  private bool _disposed = false;

  public PlayerManager(IAudioDevicesInformationService audioDevicesinformationService, IVlcLib libvlc)
  {
    _audioDevicesInformationService = audioDevicesinformationService ?? throw new ArgumentNullException(nameof(audioDevicesinformationService));
    _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
  }

  /// <summary>
  /// Pre-seeds a Game player, so Game calls reach it without SetAudioSample; arguments are not
  /// null-checked here.
  /// </summary>
  [TestOnlyConstructor("?")]
  public PlayerManager(IPlayer testGamePlayer, IAudioDevicesInformationService audioDevicesInformationService, IVlcLib libvlc)
  {
    _players.Add(DeviceRole.Game, testGamePlayer);
    _audioDevicesInformationService = audioDevicesInformationService;
    _libvlc = libvlc;
  }

  public bool IsPlaying(DeviceRole deviceRole)
  {
    return IsPlaying(GetPlayer(deviceRole));
  }

  private static bool IsPlaying(IPlayer player)
  {
    if (player == null)
    {
      return false;
    }

    return player.GetPlaybackState() == PlaybackState.Playing;
  }
  
  public TimeSpan GetPlayedDuration(DeviceRole deviceRole)
  {
    return GetPlayer(deviceRole)?.GetPlayedDuration() ?? TimeSpan.Zero;
  }

  public AudioSampleFile GetSample(DeviceRole deviceRole)
  {
    return GetPlayer(deviceRole)?.Sample;
  }

  public void SetAudioSample(DeviceRole deviceRole, AudioSampleFile sample)
  {
    ArgumentNullException.ThrowIfNull(sample, nameof(sample));

    // Requires an active render device with the requested role, even when a player already exists;
    // otherwise ArgumentException is thrown and the current player is left untouched.
    var device = _audioDevicesInformationService
      .GetAudioDevices(DeviceDataFlow.Render, State.Active, true, false)
      .FirstOrDefault(x => x.Role == deviceRole);
    if (device == null)
    {
      throw new ArgumentException($"Cannot find an active vad for role: {deviceRole}", nameof(deviceRole));
    }

    var player = GetPlayer(deviceRole);
    if (player == null)
    {
      // Only a newly created player uses the device found above; an existing player keeps the
      // device it was created with.
      player = new Player(_libvlc, sample, device);
      _players[deviceRole] = player;
    }
    else
    {
      // The playing state must be read before Stop, because Stop sets it to Stopped. A paused
      // player is therefore left stopped, not resumed.
      var isPlaying = IsPlaying(player);
      player.Stop();
      player.Sample = sample;
      if (isPlaying)
      {
        // Stop also halted the stopwatch, so this Play resets it and the played duration for the
        // new sample starts again from zero.
        player.Play();
      }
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
    Dispose(disposing: true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        // Players are disposed before the dictionary is cleared; after disposal, every role lookup
        // finds no player.
        foreach (var player in _players)
        {
          player.Value.Dispose();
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
}
