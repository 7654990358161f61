/*
 * Declares per-role sample lookup, either all samples or one by id, plus a CaptureFullPath string.
 */
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSamples.Providers;

public interface IAudioSampleProvider
{
    string CaptureFullPath { get; }

    IEnumerable<AudioSampleFile> GetSamples(DeviceRole role);

    AudioSampleFile GetSample(DeviceRole role, string sampleId);
}
