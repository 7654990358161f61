/*
 * Contract for changing capture effect settings per repository id. It covers an overall enable
 * flag plus on/off flags and float levels for noise reduction, volume stabilizer, noise gate
 * (threshold, automatic mode and its offset), impact noise reduction and noise canceling mix;
 * acoustic echo canceling has only a state call.
 */
namespace QuaraTix.Services.Interfaces
{
    public interface ICaptureEffectsService
    {
        void SetGlobalEnableState(string repositoryId, bool isEnabled);
        void SetNoiseReductionState(string repositoryId, bool isEnabled);
        void SetNoiseReductionLevel(string repositoryId, float level);
        void SetVolumeStabilizerState(string repositoryId, bool isEnabled);
        void SetVolumeStabilizerLevel(string repositoryId, float level);
        void SetNoiseGateState(string repositoryId, bool isEnabled);
        void SetNoiseGateThreshold(string repositoryId, float threshold);
        void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic);
        void SetAutomaticNoiseGateOffset(string repositoryId, float offSet);
        void SetImpactNoiseReductionState(string repositoryId, bool isEnabled);
        void SetImpactNoiseReductionAggressiveness(string repositoryId, float value);
        void SetNoiseCancelingState(string repositoryId, bool isEnabled);
        void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor);
        void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled);
    }
}
