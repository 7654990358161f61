namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
  using System;
  using LibVLCSharp.Shared;

  /// <summary>
  /// Implements <see cref="IVlcPlayer"/> using <see cref="LibVLCSharp"/> <see cref="MediaPlayer"/> class
  /// </summary>
  public class VlcPlayer : IVlcPlayer
  {
    /// <summary>
    /// VLC media player
    /// </summary>
    private MediaPlayer _player;

    /// <summary>
    /// The full path name of the wave sample
    /// </summary>
    private string _sampleFullPathName;

    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of <see cref="VlcPlayer"/> class
    /// </summary>
    /// <param name="sampleFullPathName">The full path name of the sample</param>
    /// <param name="deviceId">Output Device</param>
    public VlcPlayer(IVlcLib libvlc, string sampleFullPathName, string deviceId)
    {
      // The player is built with one media, and the path is kept so that Player can tell whether
      // its sample has changed.
      ArgumentNullException.ThrowIfNull(libvlc, nameof(libvlc));

      // The media can be disposed right after the player is built, because the player keeps what
      // it needs for playback.
      using var media = new Media(libvlc.GetLibVLC(), sampleFullPathName, FromType.FromPath);
      _player = new MediaPlayer(media);

      // The output device is set once here and no call in this class changes it, so every sample
      // plays on this device.
      _player.SetOutputDevice(deviceId);
      _sampleFullPathName = sampleFullPathName;
    }

    /// <summary>
    /// <see cref="IVlcPlayer.Play"/>
    /// </summary>
    public void Play()
    {
      // Null checks let calls made after Dispose do nothing instead of throwing.
      _player?.Play();
    }

    /// <summary>
    /// <see cref="IVlcPlayer.Pause"/>
    /// </summary>
    public void Pause()
    {
      _player?.Pause();
    }

    /// <summary>
    /// <see cref="IVlcPlayer.Stop"/>
    /// </summary>
    public void Stop()
    {
      _player?.Stop();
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
    /// Retrieves the path of the audio sample being played by the player
    /// </summary>
    /// <returns>Player's sample path</returns>
    public string GetMediaSamplePath()
    {
      return _sampleFullPathName;
    }

    /// <summary>
    /// Sets the media sample for the player
    /// </summary>
    /// <param name="sampleFullPath">Full path of audio sample</param>
    public void SetMedia(IVlcLib libvlc, string sampleFullPath)
    {
      ArgumentNullException.ThrowIfNull(libvlc, nameof(libvlc));
      using var media = new Media(libvlc.GetLibVLC(), sampleFullPath, FromType.FromPath);
      // The old media is replaced and the new one is disposed at the end of this method, just as
      // in the constructor; the player keeps playing with what it holds.
      _player.Media = media;
      _sampleFullPathName = sampleFullPath;
    }

    /// <summary>
    /// Implementation of <see cref="IDisposable"/> pattern
    /// </summary>
    /// <param name="disposing"><see cref="IDisposable"/> flag</param>
    protected virtual void Dispose(bool disposing)
    {
      // Dispose runs only once; after it the player field is null, so Play, Pause and Stop become
      // no-ops.
      if (!this._disposed)
      {
        if (disposing)
        {
          if (_player is object)
          {
            _player.Dispose();
            _player = null;
          }
        }

        _disposed = true;
      }
    }
  }
}
