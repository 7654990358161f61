/*
 * Declares lookup of audio samples for a device role by a search pattern, plus a default capture
 * path.
 */
using QuaraTix.Models.AudioSample;
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSampleProvider
{
    public interface IAudioSamples
    {
        List<AudioSample> Get(DeviceRole role, string researchPattern);
        string GetCaptureDefaultFullPath();
    }
}
