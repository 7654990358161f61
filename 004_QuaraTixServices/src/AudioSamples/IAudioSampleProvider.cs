namespace QuaraTix.Services.AudioSamples
{
  using System.Collections.Generic;
  using QuaraTix.Models.AudioSettings;

  /// <summary>
  /// Provides features to load audio samples
  /// </summary>
  public interface IAudioSampleProvider
  {
    /// <summary>
    /// Retrieves samples with the same role
    /// </summary>
    /// <param name="role"><see cref="DeviceRole"/> sample's audio device role</param>
    /// <returns>All samples for the specified <see cref="DeviceRole"/></returns>
    IEnumerable<AudioSampleFile> GetSamples(DeviceRole role);

    /// <summary>
    /// Retrieves the sample with the given audio device role and its id
    /// </summary>
    /// <param name="role">The audio device role the sample belongs to</param>
    /// <param name="sampleId">The id of the sample</param>
    /// <returns>An <see cref="AudioSampleFile"/> object that satisfies given parameters</returns>
    AudioSampleFile GetSample(DeviceRole role, string sampleId);

    /// <summary>
    /// Retrieves the sample file path for recording audio samples
    /// </summary>
    string CaptureFullPath { get; }
  }
}
