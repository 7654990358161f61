namespace QuaraTix.Services.Configs.AudioSettings.Repository.Render
{
    using System;
    using System.Globalization;
    using AudioRepository.Interfaces;
    using Models.AudioSettings;
    using static Models.AudioSettings.SmartVolume;
    using QuaraTix.Services.Analytics;

    /// <summary>
    /// Implementation responsible to map the setting with the repository value.
    /// </summary>
    public class RenderSettings : IRenderSettings
    {
        /// <summary>
        /// These are the constants that are used to identify the different settings that can be changed.
        /// </summary>
        private const string BassBoostStateSetting = "bassBoostState";
        private const string BassBoostGainSetting = "bassBoostGain";
        private const string ReverbGainDbSetting = "reverbGainDB";
        private const string GlobalRenderStateSetting = "globalRenderState";
        private const string TrebleBoostStateSetting = "trebleBoostState";
        private const string TrebleBoostGainSetting = "trebleBoostGain";
        private const string VoiceClarityStateSetting = "voiceClarityState";
        private const string VoiceClarityGainSetting = "voiceClarityGain";
        private const string SmartVolumeStateSetting = "smartVolumeState";
        private const string SmartVolumeLevelSetting = "smartVolumeLevel";
        private const string GeneralGainSetting = "generalGain";
        private const string SmartVolumeLoudnessSetting = "smartVolumeLoudness";
        private const string VirtualSurroundStateSetting = "virtualSurroundState";
        private const string AdvancedVirtualSurroundStateSetting = "advancedVirtualSurroundState";
        private const string FormFactorSetting = "formFactor";
        /// <summary>
        /// Formatted with the channel's enum name. For example, a channel named Left would give
        /// "LeftPosition". Renaming a Channel member therefore changes the name reported to
        /// analytics.
        /// </summary>
        private const string VirtualSurroundChannelPositionSettingTemplate = "{0}Position";
        private const string VirtualSurroundChannelGainSettingTemplate = "{0}Gain";
        /// <summary>
        /// Engine loudness levels for the three smart-volume presets. Each level is also the upper
        /// bound of its band when a stored level is read back, so they must stay in ascending
        /// order: soft, then balanced, then extreme.
        /// </summary>
        private const float ExtremeSmartVolumeLevel = -9f;
        private const float BalancedSmartVolumeLevel = -18f;
        private const float SoftSmartVolumeLevel = -27f;
        private readonly IAudioRepository _audioRepository;
        /// <summary>
        /// Shared by every setter. Both are stored as given by the constructor, with no null check
        /// here.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderSettings" /> class.
        /// </summary>
        /// <param name="audioRepository">The audio repository.</param>
        /// <param name="analyticsService">The analytics service.</param>
        public RenderSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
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
            // Every setter delegates to the shared updater with a getter, a setter and a fixed
            // setting name. The name is what analytics receives, so changing a constant changes
            // the reported setting.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetGlobalRenderState(repoId),
                (repoId, newValue) => _audioRepository.SetGlobalRenderState(repoId, newValue),
                GlobalRenderStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the bass boost state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetBassBoostState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetBassBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostState(repoId, newValue),
                BassBoostStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the bass boost gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="gain">The gain.</param>
        public void SetBassBoostGain(string repositoryId, float gain)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                gain,
                (repoId) => _audioRepository.GetBassBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostGain(repoId, newValue),
                BassBoostGainSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the reverb gain d b.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="gain">The gain.</param>
        public void SetReverbGainDB(string repositoryId, float gain)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                gain,
                (repoId) => _audioRepository.GetReverbGainDB(repoId),
                (repoId, newValue) => _audioRepository.SetReverbGainDB(repoId, newValue),
                ReverbGainDbSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the treble boost gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="gain">The gain.</param>
        public void SetTrebleBoostGain(string repositoryId, float gain)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                gain,
                (repoId) => _audioRepository.GetTrebleBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostGain(repoId, newValue),
                TrebleBoostGainSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the treble boost state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetTrebleBoostState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetTrebleBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostState(repoId, newValue),
                TrebleBoostStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the voice clarity gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="gain">The gain.</param>
        public void SetVoiceClarityGain(string repositoryId, float gain)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                gain,
                (repoId) => _audioRepository.GetVoiceClarityGain(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityGain(repoId, newValue),
                VoiceClarityGainSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the voice clarity state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetVoiceClarityState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetVoiceClarityState(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityState(repoId, newValue),
                VoiceClarityStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the smart volume level.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="level">The level.</param>
        public void SetSmartVolumeLevel(string repositoryId, float level)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                level,
                (repoId) => _audioRepository.GetSmartVolumeLevel(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeLevel(repoId, newValue),
                SmartVolumeLevelSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the smart volume state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetSmartVolumeState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetSmartVolumeState(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeState(repoId, newValue),
                SmartVolumeStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the smart volume loudness.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="loudnessType">Type of the loudness.</param>
        public void SetSmartVolumeLoudness(string repositoryId, LoudnessType loudnessType)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                loudnessType,
                (repoId) => LoudnessLevelToLoudnessType(_audioRepository.GetSmartVolumeLoudnessLevel(repoId)),
                (repoId, newValue) =>
                    {
                        // The preset is converted to its engine level only at write time. An enum
                        // value outside the three presets throws here, before the repository is
                        // touched.
                        var newLoudnessLevel = LoudnessTypeToLoudnessLevel(newValue);
                        _audioRepository.SetSmartVolumeLoudnessLevel(repoId, newLoudnessLevel);
                    },
                SmartVolumeLoudnessSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the general gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="gain">The gain.</param>
        public void SetGeneralGain(string repositoryId, float gain)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                gain,
                (repoId) => _audioRepository.GetGeneralGain(repoId),
                (repoId, newValue) => _audioRepository.SetGeneralGain(repoId, newValue),
                GeneralGainSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the virtual surround state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetVirtualSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetVirtualSurroundState(repoId, newValue),
                VirtualSurroundStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the surround channel position.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="position">The position.</param>
        public void SetSurroundChannelPosition(string repositoryId, Channel channel, float position)
        {
            // The invariant culture keeps the analytics name independent of the user's locale. The
            // channel is passed separately as the selector, so the repository is addressed per
            // channel.
            var settingName = string.Format(CultureInfo.InvariantCulture, VirtualSurroundChannelPositionSettingTemplate, channel.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                position,
                channel,
                (repoID, selector) => _audioRepository.GetChannelPosition(repoID, selector),
                (repoID, selector, value) => _audioRepository.SetChannelPosition(repoID, selector, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the surround channel gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="gain">The gain.</param>
        public void SetSurroundChannelGain(string repositoryId, Channel channel, float gain)
        {
            // The name is built the same way as the position name but with a "Gain" suffix. For
            // example, a channel named Left would give "LeftGain".
            var settingName = string.Format(CultureInfo.InvariantCulture, VirtualSurroundChannelGainSettingTemplate, channel.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                gain,
                channel,
                (repoID, selector) => _audioRepository.GetChannelGain(repoID, selector),
                (repoID, selector, value) => _audioRepository.SetChannelGain(repoID, selector, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the advanced virtual surround state.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoId) => _audioRepository.GetAdvancedSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetAdvancedSurroundState(repoId, newValue),
                AdvancedVirtualSurroundStateSetting,
                _analyticsService);
        }

        /// <summary>
        /// Sets the form factor.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="formFactor">The form factor.</param>
        public void SetFormFactor(string repositoryId, FormFactor formFactor)
        {
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                formFactor,
                (repoId) => _audioRepository.GetFormFactor(repoId),
                (repoId, newValue) => _audioRepository.SetFormFactor(repoId, newValue),
                FormFactorSetting,
                _analyticsService);
        }

        /// <summary>
        /// Map audio engine loudness level and loudness type on UI side
        /// </summary>
        /// <param name="loudnessLevel">
        /// Audio engine smart volume loudness level
        /// </param>
        private static LoudnessType LoudnessLevelToLoudnessType(float loudnessLevel)
        {
            // Bands are inclusive on the upper edge. A level of -27 or below is Soft; for example,
            // -30 gives Soft.
            if (loudnessLevel <= SoftSmartVolumeLevel)
            {
                return LoudnessType.Soft;
            }

            // Reached only for levels above -27, so this band is -27 < level <= -18. For example,
            // -20 gives Balanced.
            if (loudnessLevel <= BalancedSmartVolumeLevel)
            {
                return LoudnessType.Balanced;
            }
                
            // Anything above -18 is Extreme, including levels louder than the -9 preset such as
            // -5. Each preset level maps back to its own type, so a set followed by a read is a
            // round trip.
            return LoudnessType.Extreme;
        }

        /// <summary>
        /// Map UI side loudness type on audio engine internal smart volume loudness level
        /// </summary>
        /// <param name="loudnessType">Smart volume loudness type</param>
        private static float LoudnessTypeToLoudnessLevel(LoudnessType loudnessType)
        {
            // The inverse of LoudnessLevelToLoudnessType for the three known presets only. Extreme
            // gives -9, Balanced gives -18 and Soft gives -27.
            switch (loudnessType)
            {
                case LoudnessType.Extreme:
                    return ExtremeSmartVolumeLevel;
                case LoudnessType.Balanced:
                    return BalancedSmartVolumeLevel;
                case LoudnessType.Soft:
                    return SoftSmartVolumeLevel;
                default:
                    // This throws instead of picking a default level, so an unmapped LoudnessType
                    // is never written to the engine.
                    throw new ArgumentOutOfRangeException(nameof(loudnessType), loudnessType, "Unknown enum value");
            }
        }
    }
}
