/*
 * Contract implemented by RenderEffectsService for playback effect settings addressed by
 * repository id. Most members take a bool flag or a float; loudness and form factor take enums,
 * and the two surround channel members take a Channel so position and gain are set per channel.
 * Callers pass a LoudnessType rather than a float level, and the implementation converts it.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.SmartVolume;

namespace QuaraTix.Services.Interfaces
{
    public interface IRenderEffectsService
    {
        void SetGlobalEnableState(string repositoryId, bool isEnabled);
        void SetBassBoostState(string repositoryId, bool isEnabled);
        void SetBassBoostGain(string repositoryId, float gain);
        void SetReverbGainDB(string repositoryId, float gain);
        void SetTrebleBoostState(string repositoryId, bool isEnabled);
        void SetTrebleBoostGain(string repositoryId, float gain);
        void SetVoiceClarityState(string repositoryId, bool isEnabled);
        void SetVoiceClarityGain(string repositoryId, float gain);        
        void SetSmartVolumeState(string repositoryId, bool isEnabled);
        void SetSmartVolumeLevel(string repositoryId, float level);
        void SetSmartVolumeLoudness(string repositoryId, LoudnessType loudnessType);
        void SetGeneralGain(string repositoryId, float gain);
        void SetVirtualSurroundState(string repositoryId, bool isEnabled);
        void SetSurroundChannelPosition(string repositoryId, Channel channel, float position);
        void SetSurroundChannelGain(string repositoryId, Channel channel, float gain);
        void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled);
        void SetFormFactor(string repositoryId, FormFactor formFactor);
    }
}
