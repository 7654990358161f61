using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Service to extract audio samples
/// </summary>
public interface IAudioSamplesService
{
    /// <summary>
    /// Get the audio samples.
    /// </summary>
    IEnumerable<AudioSample> GetSamples(DeviceRole deviceRole);
        
    /// <summary>
    /// Play or Pause the sample
    /// </summary>
    IEnumerable<AudioSample> PlayPause(
        DeviceRole deviceRole,
        string sampleId
    );

    /// <summary>
    /// Stop all samples
    /// </summary>
    IEnumerable<AudioSample> Stop(DeviceRole deviceRole);

    /// <summary>
    /// Record the audio from the active render device (Game or Media) and play it to the active capture device (Mic)
    /// </summary>
    bool StartRecord();
    /// <summary>
    /// Stops the recording that StartRecord began.
    /// </summary>
    void StopRecord();

    /// <summary>
    /// Indicate if the recording is in progress
    /// </summary>
    bool IsRecording { get; }
}
