/*
 * Plays one AudioSampleFile on one audio device through a VLC player that is created lazily. It
 * tracks playback state in its own field instead of asking VLC, and times playback with a
 * Stopwatch. Stop disposes the VLC player, so the next Play builds a new one for the current
 * Sample.
 */
using System;
using System.Diagnostics;
using QuaraTix.IoC.Attributes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Vlc;

namespace QuaraTix.Services.AudioSamples.Players;

public class Player : IPlayer
{
    private readonly Stopwatch _stopWatch;
    private readonly AudioDevice _device;
    private readonly IVlcLib _libvlc;
    private PlaybackState _currentState;
    private IVlcPlayer _player;

    private bool _disposed;
    public AudioSampleFile Sample { get; set; }

    public Player(IVlcLib libvlc, AudioSampleFile sample , AudioDevice device)
    {
        Sample = sample ?? throw new ArgumentNullException(nameof(sample));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
        _stopWatch = new Stopwatch();
    }

    #region Testing

    /// <summary>
    /// Injects a ready VLC player; no device is set, so Play only works while that injected player
    /// has not been stopped.
    /// </summary>
    [TestOnlyConstructor("unsure why because the main constructor seems to have a player factory")]
    public Player(IVlcPlayer testPlayer, IVlcLib libvlc, AudioSampleFile sample)
    {
        _player = testPlayer;
        _libvlc = libvlc;
        Sample = sample;
        _stopWatch = new Stopwatch();
    }
    #endregion

    public void Play()
    {
        // The stopwatch resets only when it is not running. Pause does not stop it, so after Pause
        // and Play the elapsed time includes the paused time. After Stop, the next Play counts
        // from zero.
        if (!_stopWatch.IsRunning)
        {
            _stopWatch.Reset();
            _stopWatch.Start();
        }

        if (_player == null)
        {
            _player = new VlcPlayer(_libvlc, Sample.FullPath, _device.ID);
        }
        else if (_player.GetMediaSamplePath() != Sample.FullPath)
        {
            _player.SetMedia(_libvlc, Sample.FullPath);
        }

        // Repeated Play calls while Playing do nothing to the VLC player; a Paused or Stopped
        // state forwards Play.
        if (GetPlaybackState() != PlaybackState.Playing)
        {
            _player.Play();
            _currentState = PlaybackState.Playing;
        }
    }

    public void Pause()
    {
        _player?.Pause();

        // The state becomes Paused even when no VLC player exists yet.
        _currentState = PlaybackState.Paused;
    }

    public void Stop()
    {
        if (_player != null)
        {
            _player.Dispose();
            _player = null;
        }

        _stopWatch.Stop();
        
        _currentState = PlaybackState.Stopped;
    }

    public PlaybackState GetPlaybackState()
    {
        return _currentState;
    }

    /// <summary>
    /// Elapsed time since the last reset; see Play for when it resets and what it includes.
    /// </summary>
    public TimeSpan GetPlayedDuration()
    {
        return _stopWatch.Elapsed;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _player?.Dispose();
                _player = null;
            }

            _disposed = true;
        }
    }
}
