namespace QuaraTix.Services.AudioSamplePlayer.AudioPlayer
{
  using System;
  using QuaraTix.Services.AudioSamples;

  /// <summary>
  /// Provides features to play audio samples on <see cref="Models.AudioSettings.AudioDevice"/>
  /// </summary>
  public interface IPlayer : IDisposable
  {
    /// <summary>
    /// Retrieves the sample the player is associated to
    /// </summary>
    AudioSampleFile Sample { get; set; }

    /// <summary>
    /// Play the specified sample file
    /// </summary>
    void Play();

    /// <summary>
    /// Pauses samples playback
    /// </summary>
    void Pause();

    /// <summary>
    /// Stop player
    /// </summary>
    void Stop();

    /// <summary>
    /// Retrieves the playback state
    /// </summary>
    PlaybackState GetPlaybackState();

    /// <summary>
    /// Returns the duration since playing has started
    /// </summary>
    TimeSpan GetPlayedDuration();
  }
}
