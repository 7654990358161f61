/*
 * Declares per-role sample listing and playback control, plus recording with an IsRecording flag.
 * PlayPause and Stop each return a sample sequence for the role.
 */
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSamples;

public interface IAudioSamplesService
{
    bool IsRecording { get; }

    IEnumerable<AudioSample> GetSamples(DeviceRole deviceRole);

    IEnumerable<AudioSample> PlayPause(DeviceRole deviceRole, string sampleId);

    IEnumerable<AudioSample> Stop(DeviceRole deviceRole);

    bool StartRecord();

    void StopRecord();
}
