namespace QuaraTix.Services.AudioSamplePlayer.PlayerManager
{
  using System;
  using QuaraTix.Models.AudioSettings;
  using QuaraTix.Services.AudioSamples;

  /// <summary>
  /// Provides features to manage samples playing for <see cref="DeviceRole"/>
  /// </summary>
  public interface IPlayerManager : IDisposable
  {
    /// <summary>
    /// Plays the sample for the given device role
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    void Play(DeviceRole deviceRole);

    /// <summary>
    /// Pauses the sample being played for a given device role
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    void Pause(DeviceRole deviceRole);

    /// <summary>
    /// Stops the play for a given device roll
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    void Stop(DeviceRole deviceRole);

    /// <summary>
    /// Sets the sample associated to audio device role
    /// </summary>
    /// <param name="deviceRole"><see cref="DeviceRole"/></param>
    /// <param name="sample"><see cref="AudioSampleFile"/></param>
    void SetAudioSample(DeviceRole deviceRole, AudioSampleFile sample);

    /// <summary>
    /// Determines if a sample is playing for a given device role
    /// </summary>
    bool IsPlaying(DeviceRole deviceRole);

    /// <summary>
    /// Retrieves the duration of played audio sample for a given device role
    /// </summary>
    TimeSpan GetPlayedDuration(DeviceRole deviceRole);

    /// <summary>
    /// Retrieves the audio sample associated to the player with the given device role
    /// </summary>
    AudioSampleFile GetSample(DeviceRole deviceRole);
  }
}
