namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
  using System;
  using LibVLCSharp.Shared;

  /// <summary>
  /// Wrapper for <see cref="MediaPlayer"/>
  /// </summary>
  public interface IVlcPlayer : IDisposable
  {
    /// <summary>
    /// Initiate play
    /// </summary>
    void Play();

    /// <summary>
    /// Pauses play
    /// </summary>
    void Pause();

    /// <summary>
    /// Stops play
    /// </summary>
    void Stop();

    /// <summary>
    /// Retrieve the full path of the sample played by the player
    /// </summary>
    /// <returns>Player's sample path</returns>
    string GetMediaSamplePath();

    /// <summary>
    /// Sets the media for the player
    /// </summary>
    /// <param name="sampleFullPath">Media's sample full path</param>
    void SetMedia(IVlcLib libvlc, string sampleFullPath);
  }
}
