namespace QuaraTix.Services.Configs.AudioSettings.Repository.Capture
{
    using AudioRepository.Interfaces;
    using QuaraTix.Services.Analytics;

    /// <summary>
    /// Implementation responsible to map the setting with the repository value.
    /// </summary>
    public class CaptureSettings : ICaptureSettings
    {
        /// <summary>
        /// Analytics names for the microphone capture settings. Each constant is used by exactly
        /// one setter below.
        /// </summary>
        private const string GlobalCaptureStateSetting = "globalCaptureState";
        private const string NoiseReductionStateSetting = "noiseReductionState";
        private const string NoiseReductionLevelSetting = "noiseReductionLevel";
        private const string VolumeStabilizerStateSetting = "volumeStabilizerState";
        private const string VolumeStabilizerLevelSetting = "volumeStabilizerLevel";
        private const string NoiseGateStateSetting = "noiseGateState";
        private const string NoiseGateThresholdSetting = "noiseGateThreshold";
        private const string AutomaticNoiseGateStateSetting = "automaticNoiseGateState";
        private const string AutomaticNoiseGateOffsetSetting = "automaticNoiseGateOffset";
        private const string ImpactNoiseReductionStateSetting = "impactNoiseReductionState";
        /// <summary>
        /// This name is the one used by SetImpactNoiseReductionAggressiveness. The repository calls
        /// there go through the aggressiveness accessors, while analytics receives this name.
        /// </summary>
        private const string ImpactNoiseReductionGainSetting = "impactNoiseReductionGain";
        private const string NoiseCancelingStateSetting = "noiseCancelingState";
        private const string NoiseCancelingMixFactorSetting = "noiseCancelingMixFactor";
        private const string AcousticEchoCancelingStateSetting = "acousticEchoCancelingState";
        private readonly IAudioRepository _audioRepository;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureSettings" /> class.
        /// </summary>
        /// <param name="audioRepository">The audio repository.</param>
        /// <param name="analyticsService">The analytics service.</param>
        public CaptureSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Sets the global enable state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetGlobalEnableState(string repositoryId, bool isEnabled)
        {
            // The global capture switch is a separate repository value. Per-feature states below
            // are set independently of it; this class does not change them when the global state
            // changes.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetGlobalCaptureState(repoId),
                (repoId, newValue) => _audioRepository.SetGlobalCaptureState(repoId, newValue),
                GlobalCaptureStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the noise reduction.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetNoiseReductionState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetNoiseReductionState(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseReductionState(repoId, newValue),
                NoiseReductionStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the noise reduction level.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="level">The level.</param>
        public void SetNoiseReductionLevel(string repositoryId, float level)
        {
            // Levels, thresholds, offsets and mix factors are forwarded unchanged. Any clamping or
            // range rule belongs to the repository, not to this class.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                level,
                (repoId) => _audioRepository.GetNoiseReductionLevel(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseReductionLevel(repoId, newValue),
                NoiseReductionLevelSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the volume stabilizer.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetVolumeStabilizerState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetVolumeStabilizerState(repoId),
                (repoId, newValue) => _audioRepository.SetVolumeStabilizerState(repoId, newValue),
                VolumeStabilizerStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the volume stabilizer level.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="level">The level.</param>
        public void SetVolumeStabilizerLevel(string repositoryId, float level)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                level,
                (repoId) => _audioRepository.GetVolumeStabilizerLevel(repoId),
                (repoId, newValue) => _audioRepository.SetVolumeStabilizerLevel(repoId, newValue),
                VolumeStabilizerLevelSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the noise gate.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetNoiseGateState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetNoiseGateState(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseGateState(repoId, newValue),
                NoiseGateStateSetting,
                _analyticsService);
        }
            
        /// <summary>
        /// Sets the noise gate threshold.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="threshold">The threshold.</param>
        public void SetNoiseGateThreshold(string repositoryId, float threshold)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                threshold,
                (repoId) => _audioRepository.GetNoiseGateThreshold(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseGateThreshold(repoId, newValue),
                NoiseGateThresholdSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the automatic noise gate.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isAutomatic">if set to <c>true</c> [is automatic].</param>
        public void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic)
        {
            // The automatic gate state and the manual threshold are separate values. Setting one
            // here never writes the other.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isAutomatic,
                (repoId) => _audioRepository.GetAutomaticNoiseGateState(repoId),
                (repoId, newValue) => _audioRepository.SetAutomaticNoiseGateState(repoId, newValue),
                AutomaticNoiseGateStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the automatic noise gate offset.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="offSet">The off set.</param>
        public void SetAutomaticNoiseGateOffset(string repositoryId, float offSet)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                offSet,
                (repoId) => _audioRepository.GetAutomaticNoiseGateOffset(repoId),
                (repoId, newValue) => _audioRepository.SetAutomaticNoiseGateOffset(repoId, newValue),
                AutomaticNoiseGateOffsetSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the impact noise reduction.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetImpactNoiseReductionState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetImpactNoiseReductionState(repoId),
                (repoId, newValue) => _audioRepository.SetImpactNoiseReductionState(repoId, newValue),
                ImpactNoiseReductionStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the impact noise reduction aggressiveness.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="value">The value.</param>
        public void SetImpactNoiseReductionAggressiveness(string repositoryId, float value)
        {
            // The value is read and written through the aggressiveness accessors, but reported
            // under the impact noise reduction gain name.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                value,
                (repoId) => _audioRepository.GetImpactNoiseReductionAggressiveness(repoId),
                (repoId, newValue) => _audioRepository.SetImpactNoiseReductionAggressiveness(repoId, newValue),
                ImpactNoiseReductionGainSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the noise cancelling.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetNoiseCancelingState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetNoiseCancelingState(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseCancelingState(repoId, newValue),
                NoiseCancelingStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the noise cancelling mix factor.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="mixFactor">The mix factor.</param>
        public void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor)
        {
            // Like the other capture setters, this pairs a getter and a setter of the same
            // repository value, so the updater reads and writes one setting.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                mixFactor,
                (repoId) => _audioRepository.GetNoiseCancelingMixFactor(repoId),
                (repoId, newValue) => _audioRepository.SetNoiseCancelingMixFactor(repoId, newValue),
                NoiseCancelingMixFactorSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the acoustic echo canceling.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetAcousticEchoCancelingState(repoId),
                (repoId, newValue) => _audioRepository.SetAcousticEchoCancelingState(repoId, newValue),
                AcousticEchoCancelingStateSetting,
                _analyticsService);
        }
    }
}
