namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
  using System;
  using QuaraTix.Models.AudioSettings;

  /// <summary>
  /// Provides features to retrieve captured sounds from specified Microphones
  /// </summary>
  public interface IVlcRecorder : IDisposable
  {
    /// <summary>
    /// Starts sounds recording
    /// </summary>
    void Start();

    /// <summary>
    /// Stops sounds recording
    /// </summary>
    void Stop();
  }
}
