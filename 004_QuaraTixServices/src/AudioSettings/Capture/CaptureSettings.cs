/*
 * Applies user changes to capture-side audio settings of a repository entry, with one public
 * setter per setting, each a single call into the shared static UpdateSettingValue helper imported
 * from EffectsServicesHelper. Every call hands the helper the repository id, the new value, a
 * delegate that reads the current value from IAudioRepository, a delegate that writes a value
 * back, a fixed setting name and the analytics service. The class keeps no state beyond the two
 * injected services, so handling of equal values, failures and reporting is left to the helper and
 * the repository. Boolean states and float levels share the same call shape; only the value type
 * and the repository getter/setter pair differ.
 */
namespace QuaraTix.Services.AudioSettings.Capture
{
    using AudioRepository.Interfaces;
    using Interfaces;
    using static EffectsServicesHelper.EffectsServicesHelper;

    /// <summary>
    /// Wrap the business logic that handle the Capture settings.
    /// </summary>
    public class CaptureSettings : ICaptureSettings
    {
        /// <summary>
        /// Setting names handed to the helper alongside the analytics service; each public setter
        /// uses exactly one of these, so renaming one changes the key the helper receives for that
        /// setting.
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
        /// Used by SetImpactNoiseReductionAggressiveness, so that value travels under this gain
        /// name; changing it affects only that setter.
        /// </summary>
        private const string ImpactNoiseReductionGainSetting = "impactNoiseReductionGain";
        private const string NoiseCancelingStateSetting = "noiseCancelingState";
        private const string NoiseCancelingMixFactorSetting = "noiseCancelingMixFactor";
        private const string AcousticEchoCancelingStateSetting = "acousticEchoCancelingState";

        /// <summary>
        /// The repository is read and written only through the lambdas built in each setter, never
        /// directly by this class.
        /// </summary>
        private readonly IAudioRepository _audioRepository;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureSettings"/> class.
        /// </summary>
        /// <param name="audioRepository">Where the selected audio settings are lying.</param>
        /// <param name="analyticsService">Analytics for user changed values.</param>
        public CaptureSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            // Both services are stored as given, without checks; a null repository would only
            // surface when the helper invokes one of the delegates.
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <inheritdoc/>
        public void SetGlobalEnableState(string repositoryId, bool isEnabled)
        {
            // The getter and setter lambdas take the id as their own parameter rather than
            // capturing repositoryId, so the id the helper passes to them is the one read and
            // written.
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetGlobalCaptureState(repoId), (repoId, newValue) => _audioRepository.SetGlobalCaptureState(repoId, newValue), GlobalCaptureStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseReductionState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetNoiseReductionState(repoId), (repoId, newValue) => _audioRepository.SetNoiseReductionState(repoId, newValue), NoiseReductionStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseReductionLevel(string repositoryId, float level)
        {
            // Float settings go through the same helper; the value is forwarded unchanged with no
            // range check in this class, so any clamping or validation must come from the helper
            // or the repository.
            UpdateSettingValue(repositoryId, level, (repoId) => _audioRepository.GetNoiseReductionLevel(repoId), (repoId, newValue) => _audioRepository.SetNoiseReductionLevel(repoId, newValue), NoiseReductionLevelSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetVolumeStabilizerState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetVolumeStabilizerState(repoId), (repoId, newValue) => _audioRepository.SetVolumeStabilizerState(repoId, newValue), VolumeStabilizerStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetVolumeStabilizerLevel(string repositoryId, float level)
        {
            UpdateSettingValue(repositoryId, level, (repoId) => _audioRepository.GetVolumeStabilizerLevel(repoId), (repoId, newValue) => _audioRepository.SetVolumeStabilizerLevel(repoId, newValue), VolumeStabilizerLevelSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseGateState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetNoiseGateState(repoId), (repoId, newValue) => _audioRepository.SetNoiseGateState(repoId, newValue), NoiseGateStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseGateThreshold(string repositoryId, float threshold)
        {
            UpdateSettingValue(repositoryId, threshold, (repoId) => _audioRepository.GetNoiseGateThreshold(repoId), (repoId, newValue) => _audioRepository.SetNoiseGateThreshold(repoId, newValue), NoiseGateThresholdSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic)
        {
            // isAutomatic is stored through its own repository pair, separate from the flag
            // written by SetNoiseGateState; neither setter touches the other's value.
            UpdateSettingValue(repositoryId, isAutomatic, (repoId) => _audioRepository.GetAutomaticNoiseGateState(repoId), (repoId, newValue) => _audioRepository.SetAutomaticNoiseGateState(repoId, newValue), AutomaticNoiseGateStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetAutomaticNoiseGateOffset(string repositoryId, float offSet)
        {
            UpdateSettingValue(repositoryId, offSet, (repoId) => _audioRepository.GetAutomaticNoiseGateOffset(repoId), (repoId, newValue) => _audioRepository.SetAutomaticNoiseGateOffset(repoId, newValue), AutomaticNoiseGateOffsetSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetImpactNoiseReductionState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetImpactNoiseReductionState(repoId), (repoId, newValue) => _audioRepository.SetImpactNoiseReductionState(repoId, newValue), ImpactNoiseReductionStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetImpactNoiseReductionAggressiveness(string repositoryId, float value)
        {
            // Reads and writes the aggressiveness pair on the repository but passes
            // ImpactNoiseReductionGainSetting as the setting name.
            UpdateSettingValue(repositoryId, value, (repoId) => _audioRepository.GetImpactNoiseReductionAggressiveness(repoId), (repoId, newValue) => _audioRepository.SetImpactNoiseReductionAggressiveness(repoId, newValue), ImpactNoiseReductionGainSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseCancelingState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetNoiseCancelingState(repoId), (repoId, newValue) => _audioRepository.SetNoiseCancelingState(repoId, newValue), NoiseCancelingStateSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor)
        {
            // mixFactor is forwarded as a float, matching the type of the
            // GetNoiseCancelingMixFactor and SetNoiseCancelingMixFactor pair the helper is given.
            UpdateSettingValue(repositoryId, mixFactor, (repoId) => _audioRepository.GetNoiseCancelingMixFactor(repoId), (repoId, newValue) => _audioRepository.SetNoiseCancelingMixFactor(repoId, newValue), NoiseCancelingMixFactorSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled)
        {
            // A new capture setting follows this same pattern: a name constant above plus a
            // getter/setter pair on IAudioRepository passed to UpdateSettingValue.
            UpdateSettingValue(repositoryId, isEnabled, (repoId) => _audioRepository.GetAcousticEchoCancelingState(repoId), (repoId, newValue) => _audioRepository.SetAcousticEchoCancelingState(repoId, newValue), AcousticEchoCancelingStateSetting, _analyticsService);
        }
    }
}
