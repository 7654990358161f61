/*
 * Writes single render-effect settings for one audio repository: bass boost, treble boost, voice
 * clarity, reverb, smart volume, general gain, form factor and virtual surround per channel. Every
 * public setter passes four things to a statically imported shared helper, along with the
 * analytics service: the new value, a matching getter and setter on the injected repository, and a
 * fixed setting name. Smart volume loudness is the one setting whose stored form differs from what
 * callers pass. The repository keeps a float level, and two private converters translate between
 * that level and the three loudness types.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.EffectsServicesHelper.Enums;
using QuaraTix.Services.Interfaces;
using static QuaraTix.Services.EffectsServicesHelper.EffectsServicesHelper;
using SmartVolumeLoudness = QuaraTix.Models.AudioSettings.SmartVolume.LoudnessType;

namespace QuaraTix.Services.AudioSettings.Render
{
    /// <summary>
    /// Represents render settings.
    /// </summary>
    public class RenderSettings : IRenderSettings
    {
        /// <summary>
        /// Setting names passed to the update helper with the analytics service. Changing one of
        /// these strings changes the name the helper receives for that setting.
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
        /// Templates filled with the channel enum's name, so Channel.FrontLeft yields
        /// FrontLeftPosition and FrontLeftGain.
        /// </summary>
        private const string VirtualSurroundChannelPositionSettingTemplate = "{0}Position";
        private const string VirtualSurroundChannelGainSettingTemplate = "{0}Gain";
        /// <summary>
        /// Level written to the repository for each loudness type. The Soft and Balanced values
        /// also act as the upper bounds of their bands when a stored level is read back as a type.
        /// </summary>
        private const float ExtremeSmartVolumeLevel = -9f;
        private const float BalancedSmartVolumeLevel = -18f;
        private const float SoftSmartVolumeLevel = -27f;

        /// <summary>
        /// Source and sink of every setting value; each public method binds one of its getter and
        /// setter pairs.
        /// </summary>
        private readonly IAudioRepository _audioRepository;
        /// <summary>
        /// Not used directly here; it is forwarded to the helper on every update.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        public RenderSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <inheritdoc />
        public void SetGlobalEnableState(string repositoryId, bool isEnabled)
        {
            // Same pattern as every other setter in this class. The helper gets the new value, the
            // repository getter and setter for it, and the setting name, and the repository id
            // selects which device's settings are touched.
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetGlobalRenderState,
                _audioRepository.SetGlobalRenderState,
                GlobalRenderStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetBassBoostState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetBassBoostState,
                _audioRepository.SetBassBoostState,
                BassBoostStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetBassBoostGain(string repositoryId, float gain)
        {
            UpdateSettingValue(
                repositoryId,
                gain,
                _audioRepository.GetBassBoostGain,
                _audioRepository.SetBassBoostGain,
                BassBoostGainSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetReverbGainDB(string repositoryId, float gain)
        {
            UpdateSettingValue(
                repositoryId,
                gain,
                _audioRepository.GetReverbGainDB,
                _audioRepository.SetReverbGainDB,
                ReverbGainDbSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetTrebleBoostGain(string repositoryId, float gain)
        {
            UpdateSettingValue(
                repositoryId,
                gain,
                _audioRepository.GetTrebleBoostGain,
                _audioRepository.SetTrebleBoostGain,
                TrebleBoostGainSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetTrebleBoostState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetTrebleBoostState,
                _audioRepository.SetTrebleBoostState,
                TrebleBoostStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetVoiceClarityGain(string repositoryId, float gain)
        {
            UpdateSettingValue(
                repositoryId,
                gain,
                _audioRepository.GetVoiceClarityGain,
                _audioRepository.SetVoiceClarityGain,
                VoiceClarityGainSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetVoiceClarityState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetVoiceClarityState,
                _audioRepository.SetVoiceClarityState,
                VoiceClarityStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetSmartVolumeLevel(string repositoryId, float level)
        {
            UpdateSettingValue(
                repositoryId,
                level,
                _audioRepository.GetSmartVolumeLevel,
                _audioRepository.SetSmartVolumeLevel,
                SmartVolumeLevelSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetSmartVolumeState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetSmartVolumeState,
                _audioRepository.SetSmartVolumeState,
                SmartVolumeStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetSmartVolumeLoudness(string repositoryId, SmartVolumeLoudness loudnessType)
        {
            // Loudness goes through lambdas instead of method groups because the repository stores
            // a float level. The getter maps the stored level to a type and the setter maps the
            // type back, so the helper deals in loudness types on both sides.
            UpdateSettingValue(
                repositoryId,
                loudnessType,
                getValue: repoId => LoudnessLevelToLoudnessType(_audioRepository.GetSmartVolumeLoudnessLevel(repoId)),
                setValue: (repoId, newValue) =>
                {
                    // Throws ArgumentOutOfRangeException before anything is written if newValue is
                    // not Extreme, Balanced or Soft.
                    var level = LoudnessTypeToLoudnessLevel(newValue);
                    _audioRepository.SetSmartVolumeLoudnessLevel(repoId, level);
                },
                SmartVolumeLoudnessSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetGeneralGain(string repositoryId, float gain)
        {
            UpdateSettingValue(
                repositoryId,
                gain,
                _audioRepository.GetGeneralGain,
                _audioRepository.SetGeneralGain,
                GeneralGainSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            // Standard and advanced surround are separate repository settings with separate names.
            // RenderConfigSettings writes the same flag to both.
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetVirtualSurroundState,
                _audioRepository.SetVirtualSurroundState,
                VirtualSurroundStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetSurroundChannelPosition(string repositoryId, Channel channel, float position)
        {
            // Builds the per-channel name with the invariant culture so the text does not vary
            // with the current culture; for example, Channel.RearLeft gives RearLeftPosition.
            string SETTING_NAME = string.Format(System.Globalization.CultureInfo.InvariantCulture, VirtualSurroundChannelPositionSettingTemplate, channel.ToString());
            // The selector variant also receives the channel, next to a getter and setter that
            // take a channel, so one method covers every surround channel.
            UpdateSettingValueWithSelector(
                repositoryId,
                position,
                channel,
                _audioRepository.GetChannelPosition,
                _audioRepository.SetChannelPosition,
                SETTING_NAME,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetSurroundChannelGain(string repositoryId, Channel channel, float gain)
        {
            // Built like the position name but with the Gain suffix; for example, Channel.Center
            // gives CenterGain.
            string SETTING_NAME = string.Format(System.Globalization.CultureInfo.InvariantCulture, VirtualSurroundChannelGainSettingTemplate, channel.ToString());
            UpdateSettingValueWithSelector(
                repositoryId,
                gain,
                channel,
                _audioRepository.GetChannelGain,
                _audioRepository.SetChannelGain,
                SETTING_NAME,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            UpdateSettingValue(
                repositoryId,
                isEnabled,
                _audioRepository.GetAdvancedSurroundState,
                _audioRepository.SetAdvancedSurroundState,
                AdvancedVirtualSurroundStateSetting,
                _analyticsService);
        }

        /// <inheritdoc />
        public void SetFormFactor(string repositoryId, FormFactor formFactor)
        {
            // Form factor is passed as its enum directly, with no conversion, unlike loudness.
            UpdateSettingValue(
                repositoryId,
                formFactor,
                _audioRepository.GetFormFactor,
                _audioRepository.SetFormFactor,
                FormFactorSetting,
                _analyticsService);
        }

        /// <summary>
        /// Converts a loudness level to a loudness type.
        /// </summary>
        /// <param name="loudnessLevel">The loudness level to convert.</param>
        /// <returns>The appropriate loudness type.</returns>
        private static SmartVolumeLoudness LoudnessLevelToLoudnessType(float loudnessLevel)
        {
            // Bands are checked from the lowest level up: at or below -27 is Soft, above -27 up to
            // -18 is Balanced, and above -18 is Extreme. For example, -30 gives Soft, -20 gives
            // Balanced and -10 gives Extreme. Each of the three written levels (-27, -18, -9) maps
            // back to its own type, while a stored level between them snaps to the band it falls
            // in.
            if (loudnessLevel <= SoftSmartVolumeLevel)
            {
                return SmartVolumeLoudness.Soft;
            }

            // Reached only for levels above -27, so this test covers the range from just above -27
            // up to -18 inclusive.
            if (loudnessLevel <= BalancedSmartVolumeLevel)
            {
                return SmartVolumeLoudness.Balanced;
            }

            // Anything above -18 reads as Extreme, including levels above -9.
            return SmartVolumeLoudness.Extreme;
        }

        /// <summary>
        /// Converts a loudness type to a loudness level.
        /// </summary>
        /// <param name="loudnessType">The loudness type to convert.</param>
        /// <returns>The appropriate loudness level.</returns>
        private static float LoudnessTypeToLoudnessLevel(SmartVolumeLoudness loudnessType)
        {
            // Any value outside the three named members, such as an integer cast to the enum,
            // throws here instead of producing a level.
            return loudnessType switch
            {
                SmartVolumeLoudness.Extreme => ExtremeSmartVolumeLevel,
                SmartVolumeLoudness.Balanced => BalancedSmartVolumeLevel,
                SmartVolumeLoudness.Soft => SoftSmartVolumeLevel,
                _ => throw new ArgumentOutOfRangeException(nameof(loudnessType), loudnessType, "Unknown enum value")
            };
        }
    }
}
