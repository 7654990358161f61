namespace QuaraTix.Services.AudioSamplePlayer
{
  /// <summary>
  /// Authorized player states
  /// </summary>
  public enum PlaybackState
  {
    /// <summary>
    /// Stopped playback state
    /// </summary>
    Stopped = 0,

    /// <summary>
    /// Playing playback state
    /// </summary>
    Playing = 1,

    /// <summary>
    /// Paused playback state
    /// </summary>
    Paused = 2
  }
}
