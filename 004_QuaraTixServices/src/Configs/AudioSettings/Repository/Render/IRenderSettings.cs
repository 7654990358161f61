/*
 * Declares playback-side setters keyed by repositoryId: a global switch, bool states with float
 * gains or levels for each enhancement, and typed values for loudness, channel and form factor.
 */
using QuaraTix.Models.AudioSettings;
using static QuaraTix.Models.AudioSettings.SmartVolume;

namespace QuaraTix.Services.Configs.AudioSettings.Repository.Render;

public interface IRenderSettings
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

    /// <summary>
    /// LoudnessType is the type nested in SmartVolume, reachable here through the static import.
    /// </summary>
    void SetSmartVolumeLoudness(string repositoryId, LoudnessType loudnessType);

    void SetGeneralGain(string repositoryId, float gain);

    void SetVirtualSurroundState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Surround position and gain are set per Channel, so each channel is adjusted with its own
    /// call.
    /// </summary>
    void SetSurroundChannelPosition(string repositoryId, Channel channel, float position);

    void SetSurroundChannelGain(string repositoryId, Channel channel, float gain);

    void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled);

    void SetFormFactor(string repositoryId, FormFactor formFactor);
}
