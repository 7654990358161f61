/*
 * Declares setters for capture processing, each keyed by repositoryId. There is a global switch,
 * and then for each effect a bool state. Every effect except acoustic echo canceling also has one
 * or more float parameters.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs.AudioSettings.Repository.Capture;

public interface ICaptureSettings
{
    // Global

    void SetGlobalEnableState(string repositoryId, bool isEnabled);


    // Noise reduction

    void SetNoiseReductionState(string repositoryId, bool isEnabled);

    void SetNoiseReductionLevel(string repositoryId, float level);


    // Volume Stabilizer

    void SetVolumeStabilizerState(string repositoryId, bool isEnabled);

    void SetVolumeStabilizerLevel(string repositoryId, float level);


    // Noise gate

    void SetNoiseGateState(string repositoryId, bool isEnabled);

    void SetNoiseGateThreshold(string repositoryId, float threshold);

    /// <summary>
    /// This is a second bool for the noise gate, separate from SetNoiseGateState in this contract.
    /// SetAutomaticNoiseGateOffset pairs with it in the same way that SetNoiseGateThreshold pairs
    /// with the state.
    /// </summary>
    void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic);

    void SetAutomaticNoiseGateOffset(string repositoryId, float offSet);


    // Impact noise reduction

    void SetImpactNoiseReductionState(string repositoryId, bool isEnabled);

    void SetImpactNoiseReductionAggressiveness(string repositoryId, float value);


    // Noise Canceling

    void SetNoiseCancelingState(string repositoryId, bool isEnabled);

    void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor);


    // Acoustic Echo Canceling

    void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled);
}
