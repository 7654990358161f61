/*
 * Exposes audio sample lookup per device role and the default capture recording path.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.AudioSamples
{
    public interface IAudioSamples
    {
        IEnumerable<AudioSample> Get(DeviceRole role, string researchPattern);
        string GetCaptureDefaultFullPath();
    }
}
