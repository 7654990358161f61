namespace QuaraTix.Services.AudioSamplePlayer.AudioPlayer
{
  using System;
  using System.Diagnostics;
  using QuaraTix.Models.AudioSettings;
  using QuaraTix.Services.AudioSamplePlayer.VLC;
  using QuaraTix.Services.AudioSamples;

  /// <summary>
  /// Implementation of <see cref="IPlayer"/>
  /// </summary>
  public class Player : IPlayer
  {
    /// <summary>
    /// Measures time since Play started. It keeps running through Pause and is only halted by Stop.
    /// </summary>
    private readonly Stopwatch _stopWatch;
    private readonly AudioDevice _device;
    private readonly IVlcLib _libvlc;
    private PlaybackState _currentState;
    private IVlcPlayer _player;
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of <see cref="Player"/> class
    /// </summary>
    /// <param name="sample">Sample to play</param>
    /// <param name="device">Audio device</param>
    public Player(IVlcLib libvlc, AudioSampleFile sample, AudioDevice device)
    {
      Sample = sample ?? throw new ArgumentNullException(nameof(sample));
      _device = device ?? throw new ArgumentNullException(nameof(device));
      _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
      _stopWatch = new Stopwatch();
    }

    [IoC.Attributes.TestOnlyConstructor("unsure why because the main constructor seems to have a player factory")]
    public Player(IVlcPlayer testPlayer, IVlcLib libvlc, AudioSampleFile sample)
    {
      _player = testPlayer;
      _libvlc = libvlc;
      Sample = sample;
      _stopWatch = new Stopwatch();
    }

    /// <summary>
    /// Retrieves the sample the player is associated to
    /// </summary>
    public AudioSampleFile Sample { get; set; }

    /// <summary>
    /// <see cref="IPlayer.Play()"/>
    /// </summary>
    public void Play()
    {
      // A fresh Play after Stop restarts the clock. A Play after Pause keeps counting, because the
      // clock was never stopped.
      if (!_stopWatch.IsRunning)
      {
        _stopWatch.Reset();
        _stopWatch.Start();
      }

      // The VLC player is created lazily on the first Play after construction or Stop. Its media
      // is swapped only when the sample path differs.
      if (_player == null)
      {
        // The device id comes from the main constructor; the test constructor leaves the device
        // null.
        _player = new VlcPlayer(_libvlc, Sample.FullPath, _device.ID);
      }
      else
      {
        if (_player.GetMediaSamplePath() != Sample.FullPath)
        {
          _player.SetMedia(_libvlc, Sample.FullPath);
        }
      }

      // Play is skipped while already playing, so repeated calls do not restart the sample.
      if (GetPlaybackState() != PlaybackState.Playing)
      {
        _player.Play();
        _currentState = PlaybackState.Playing;
      }
    }

    /// <summary>
    /// <see cref="IPlayer.Pause()"/>
    /// </summary>

    public void Pause()
    {
      _player?.Pause();
      // The state becomes Paused even when no VLC player exists.
      _currentState = PlaybackState.Paused;
    }

    /// <summary>
    /// <see cref="IPlayer.Stop()"/>
    /// </summary>
    public void Stop()
    {
      if (_player is not null)
      {
        // Stop releases the VLC player entirely. The next Play rebuilds it and starts from the
        // beginning.
        _player.Dispose();
        _player = null;
      }

      _stopWatch.Stop();
      _currentState = PlaybackState.Stopped;
    }

    /// <summary>
    /// <see cref="IPlayer.GetPlaybackState"/>
    /// </summary>
    public PlaybackState GetPlaybackState()
    {
      return _currentState;
    }

    /// <summary>
    /// <see cref="IPlayer.GetPlayedDuration"/>
    /// </summary>
    public TimeSpan GetPlayedDuration()
    {
      return _stopWatch.Elapsed;
    }

    /// <summary>
    /// Disposes the resources used by the player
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
          _player?.Dispose();
          _player = null;
        }

        _disposed = true;
      }
    }
  }
}
