namespace QuaraTix.Services.AudioSettings.Capture
{
  /// <summary>
  /// Provides features to setup audio capture parameters
  /// </summary>
  public interface ICaptureSettings
  {
    /// <summary>
    /// Sets enable state for the capture global enable switch
    /// </summary>
    /// <param name="isEnabled">Enable state to be set</param>
    void SetGlobalEnableState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets enable state for the noise reduction feature
    /// </summary>
    /// <param name="isEnabled">Enable state to be set</param>
    void SetNoiseReductionState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets noise reduction aggressiveness
    /// </summary>
    /// <param name="level">Noise reduction intensity value</param>
    void SetNoiseReductionLevel(string repositoryId, float level);

    /// <summary>
    /// Sets enable state for the volume stabilizer
    /// </summary>
    /// <param name="isEnabled">Enable state to be set</param>
    void SetVolumeStabilizerState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets the volume stabilizer level
    /// </summary>
    /// <param name="level">The volume stabilzer level</param>
    void SetVolumeStabilizerLevel(string repositoryId, float level);

    /// <summary>
    /// Sets enable state for the noise gate
    /// </summary>
    /// <param name="isEnabled">Enable state to be set</param>
    void SetNoiseGateState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets noise gate threshold to the specified value
    /// </summary>
    /// <param name="threshold">Noise gate threshold</param>
    void SetNoiseGateThreshold(string repositoryId, float threshold);

    /// <summary>
    /// Sets automatic state for the noise gate
    /// </summary>
    /// <param name="isAutomatic">Auto state to be set</param>
    void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic);

    /// <summary>
    /// Sets offset applied to automatic noise gate threshold
    /// </summary>
    /// <param name="offSet">Automatic noise gate offset</param>
    void SetAutomaticNoiseGateOffset(string repositoryId, float offSet);

    /// <summary>
    /// Sets enable state for the Impact Noise Reduction (INR)
    /// </summary>
    /// <param name="isEnabled">Enable state to be set</param>
    void SetImpactNoiseReductionState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets the Impact noise reduction aggressiveness
    /// </summary>
    /// <param name="value">Aggressiveness level to set</param>
    void SetImpactNoiseReductionAggressiveness(string repositoryId, float value);

    /// <summary>
    /// Sets enable state for the noise canceling
    /// </summary>
    /// <param name="isEnabled">Enable state to set</param>
    void SetNoiseCancelingState(string repositoryId, bool isEnabled);

    /// <summary>
    /// Sets the noise canceling mix factor
    /// </summary>
    /// <param name="mixFactor">The noise canceling mix factor</param>
    void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor);

    /// <summary>
    /// Sets the enable state of acousting echo canceling feature
    /// </summary>
    /// <param name="isEnabled">Acoustic canceling enable state</param>
    void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled);
  }
}
