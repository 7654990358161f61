namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
  using System;
  using System.Threading;
  using LibVLCSharp.Shared;

  /// <summary>
  /// Wrapper Implementation of <see cref="IVlcRecorder"/> using <see cref="LibVLCSharp"/> library media player
  /// </summary>
  public class VlcRecorder : IVlcRecorder
  {
    private readonly MediaPlayer _recorder;
    private readonly ManualResetEvent _recordingStartedEvent = new(false);
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of <see cref="VlcRecorder"/> class
    /// </summary>
    /// <param name="fullPath">The full file path to write captured audio to</param>
    /// <param name="deviceFriendlyName">The device to capture from</param>
    public VlcRecorder(IVlcLib libvlc, string fullPath, string deviceFriendlyName)
    {
      ArgumentNullException.ThrowIfNull(libvlc, nameof(libvlc));

      // Capture goes through the dshow input with video turned off, and only the named audio
      // device is read.
      using var media = new Media(libvlc.GetLibVLC(), $"dshow://", FromType.FromLocation);

      media.AddOption(":dshow-vdev=none");
      media.AddOption($":dshow-adev={deviceFriendlyName}");
      // Live caching is set to zero so that capture starts with as little delay as possible.
      media.AddOption(":live-caching=0");
      // The stream is transcoded to Vorbis audio only and written to fullPath. The braces are
      // doubled because this is an interpolated string.
      media.AddOption($":sout=#transcode{{vcodec=none,acodec=vorbis}}:std{{access=file,dst=\"{fullPath}\"}}");
      _recorder = new MediaPlayer(media);
      _recorder.Buffering += this.RecordBuffering;
    }

    private void RecordBuffering(object sender, MediaPlayerBufferingEventArgs e)
    {
      // Signals the start only once the buffer is full and the player reports it is playing.
      if (e.Cache == 100.0 && _recorder.IsPlaying)
        _recordingStartedEvent.Set();
    }

    /// <summary>
    /// <see cref="IVlcRecorder.Start"/>
    /// </summary>
    public void Start()
    {
      _recorder?.Play();
      // Blocks for at most two seconds; if buffering never reaches full, Start returns anyway and
      // the capture may not have begun yet.
      _recordingStartedEvent.WaitOne(TimeSpan.FromMilliseconds(2000));
    }

    /// <summary>
    /// <see cref="IVlcRecorder.Stop"/>
    /// </summary>
    public void Stop()
    {
      _recorder?.Stop();
      // Resetting the event makes the next Start wait again for a fresh buffering signal.
      _recordingStartedEvent.Reset();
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
          this._recorder?.Dispose();
        }

        _disposed = true;
      }
    }
  }
}
