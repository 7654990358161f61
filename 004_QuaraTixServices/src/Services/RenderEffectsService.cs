/*
 * Applies playback-effect changes for one repository id by routing every public setter through
 * EffectsServicesHelper. Each setter hands the helper the id, the requested value, a reader and a
 * writer lambda over the matching IAudioRepository pair, a setting name and the analytics service.
 * The two surround channel setters use the selector variant, so the channel decides which value is
 * read and written. The only value translation is for smart-volume loudness, where the caller's
 * enum maps to and from the float level the repository stores.
 */
using System;
using System.Globalization;

using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.SmartVolume;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.EffectsServicesHelper;

namespace QuaraTix.Services.Services
{
    public class RenderEffectsService : IRenderEffectsService
    {
        /// <summary>
        /// These setting names are handed to the helper alongside the analytics service. Each name
        /// belongs to one setter, so editing a string changes what the helper receives without
        /// changing which repository value is written.
        /// </summary>
        private const string BASS_BOOST_STATE_SETTING = "bassBoostState";
        private const string BASS_BOOST_GAIN_SETTING = "bassBoostGain";
        private const string REVERB_GAIN_DB_SETTING = "reverbGainDB";
        private const string GLOBAL_RENDER_STATE_SETTING = "globalRenderState";
        private const string TREBLE_BOOST_STATE_SETTING = "trebleBoostState";
        private const string TREBLE_BOOST_GAIN_SETTING = "trebleBoostGain";
        private const string VOICE_CLARITY_STATE_SETTING = "voiceClarityState";
        private const string VOICE_CLARITY_GAIN_SETTING = "voiceClarityGain";
        private const string SMART_VOLUME_STATE_SETTING = "smartVolumeState";
        private const string SMART_VOLUME_LEVEL_SETTING = "smartVolumeLevel";
        private const string GENERAL_GAIN_SETTING = "generalGain";
        private const string SMART_VOLUME_LOUDNESS_SETTING = "smartVolumeLoudness";
        private const string VIRTUAL_SURROUND_STATE_SETTING = "virtualSurroundState";
        private const string ADVANCED_VIRTUAL_SURROUND_STATE_SETTING = "advancedVirtualSurroundState";
        private const string FORM_FACTOR_SETTING = "formFactor";
        /// <summary>
        /// The channel templates are filled with channel.ToString(), giving the enum member name
        /// followed by "Position" or "Gain".
        /// </summary>
        private const string VIRTUAL_SURROUND_CHANNEL_POSITION_SETTING_TEMPLATE = "{0}Position"; // 0 is the Channel
        private const string VIRTUAL_SURROUND_CHANNEL_GAIN_SETTING_TEMPLATE = "{0}Gain"; // 0 is the Channel

        /// <summary>
        /// The lambdas below read _audioRepository when the helper invokes them, not when they are
        /// created.
        /// </summary>
        private readonly IAudioRepository _audioRepository;
        private readonly IAnalyticsService _analyticsService;

        public RenderEffectsService(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// This is the pattern for every non-surround setter. The lambdas take the id from the
        /// helper's repoId argument instead of capturing repositoryId, and the helper gets a reader
        /// and a writer for the same stored value.
        /// </summary>
        public void SetGlobalEnableState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetGlobalRenderState(repoId),
                (repoId, newValue) => _audioRepository.SetGlobalRenderState(repoId, newValue),
                GLOBAL_RENDER_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// The reader and writer must target the same repository property, as GetBassBoostState and
        /// SetBassBoostState do here; otherwise the helper would read one value and write another.
        /// </summary>
        public void SetBassBoostState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetBassBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostState(repoId, newValue),
                BASS_BOOST_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// The gain is forwarded as given, and this method does no range check of its own.
        /// </summary>
        public void SetBassBoostGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                gain,
                repoId => _audioRepository.GetBassBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostGain(repoId, newValue),
                BASS_BOOST_GAIN_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// This follows the same float pattern as the other gains; this class has no separate state
        /// flag for reverb.
        /// </summary>
        public void SetReverbGainDB(string repositoryId, float gain)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                gain,
                repoId => _audioRepository.GetReverbGainDB(repoId),
                (repoId, newValue) => _audioRepository.SetReverbGainDB(repoId, newValue),
                REVERB_GAIN_DB_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// Treble gain and treble state are independent setters, and changing the gain here does
        /// not touch the state flag.
        /// </summary>
        public void SetTrebleBoostGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                gain,
                repoId => _audioRepository.GetTrebleBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostGain(repoId, newValue),
                TREBLE_BOOST_GAIN_SETTING,
                _analyticsService
            );
        }

        public void SetTrebleBoostState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetTrebleBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostState(repoId, newValue),
                TREBLE_BOOST_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// As with treble, voice clarity gain and its state flag are written through separate
        /// calls.
        /// </summary>
        public void SetVoiceClarityGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                gain,
                repoId => _audioRepository.GetVoiceClarityGain(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityGain(repoId, newValue),
                VOICE_CLARITY_GAIN_SETTING,
                _analyticsService
            );
        }

        public void SetVoiceClarityState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetVoiceClarityState(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityState(repoId, newValue),
                VOICE_CLARITY_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// The smart volume level is a plain float, separate from the loudness level that
        /// SetSmartVolumeLoudness writes through its own repository pair.
        /// </summary>
        public void SetSmartVolumeLevel(string repositoryId, float level)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                level,
                repoId => _audioRepository.GetSmartVolumeLevel(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeLevel(repoId, newValue),
                SMART_VOLUME_LEVEL_SETTING,
                _analyticsService
            );
        }

        public void SetSmartVolumeState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetSmartVolumeState(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeState(repoId, newValue),
                SMART_VOLUME_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// The repository stores loudness as a float level while callers use LoudnessType, so both
        /// lambdas convert. The reader maps the stored level to a type through
        /// LoudnessLevelToLoudnessType, and the writer maps the requested type back to a level, so
        /// the helper works only with LoudnessType values.
        /// </summary>
        public void SetSmartVolumeLoudness(string repositoryId, LoudnessType loudnessType)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                loudnessType,
                repoId => LoudnessLevelToLoudnessType(_audioRepository.GetSmartVolumeLoudnessLevel(repoId)),
                (repoId, newValue) => {
                    // This throws ArgumentOutOfRangeException for a type other than Extreme,
                    // Balanced or Soft, and it does so when the helper invokes this writer.
                    float newLoudnessLevel = LoudnessTypeToLoudnessLevel(newValue);
                    _audioRepository.SetSmartVolumeLoudnessLevel(repoId, newLoudnessLevel);
                },
                SMART_VOLUME_LOUDNESS_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// This class has no state flag matching general gain; the value is written through this
        /// single float setter.
        /// </summary>
        public void SetGeneralGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                gain,
                repoId => _audioRepository.GetGeneralGain(repoId),
                (repoId, newValue) => _audioRepository.SetGeneralGain(repoId, newValue),
                GENERAL_GAIN_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// This is the basic virtual surround flag; the advanced flag is a separate repository
        /// value set by SetAdvancedVirtualSurroundState.
        /// </summary>
        public void SetVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetVirtualSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetVirtualSurroundState(repoId, newValue),
                VIRTUAL_SURROUND_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// The setting name is built per call from the channel, so each channel reaches the helper
        /// under its own name. The channel is also passed as the selector so the reader and writer
        /// address only that channel's position. InvariantCulture keeps the name the same under any
        /// current culture.
        /// </summary>
        public void SetSurroundChannelPosition(string repositoryId, Channel channel, float position)
        {
            string virtualSurroundChannelPositionSetting = string.Format(CultureInfo.InvariantCulture, VIRTUAL_SURROUND_CHANNEL_POSITION_SETTING_TEMPLATE, channel.ToString());
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValueWithSelector(
                repositoryId,
                position,
                channel,
                (repoID, selector) => _audioRepository.GetChannelPosition(repoID, selector),
                (repoID, selector, value) => _audioRepository.SetChannelPosition(repoID, selector, value),
                virtualSurroundChannelPositionSetting,
                _analyticsService
            );
        }

        /// <summary>
        /// This mirrors SetSurroundChannelPosition for gain, using the same selector flow with the
        /// name built from the gain template.
        /// </summary>
        public void SetSurroundChannelGain(string repositoryId, Channel channel, float gain)
        {
            string virtualSurroundChannelGainSetting = string.Format(CultureInfo.InvariantCulture, VIRTUAL_SURROUND_CHANNEL_GAIN_SETTING_TEMPLATE, channel.ToString());
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValueWithSelector(
                repositoryId,
                gain,
                channel,
                (repoID, selector) => _audioRepository.GetChannelGain(repoID, selector),
                (repoID, selector, value) => _audioRepository.SetChannelGain(repoID, selector, value),
                virtualSurroundChannelGainSetting,
                _analyticsService
            );
        }

        public void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                isEnabled,
                repoId => _audioRepository.GetAdvancedSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetAdvancedSurroundState(repoId, newValue),
                ADVANCED_VIRTUAL_SURROUND_STATE_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// FormFactor is stored as the enum itself, so unlike loudness neither lambda applies a
        /// conversion.
        /// </summary>
        public void SetFormFactor(string repositoryId, FormFactor formFactor)
        {
            EffectsServicesHelper.EffectsServicesHelper.UpdateSettingValue(
                repositoryId,
                formFactor,
                repoId => _audioRepository.GetFormFactor(repoId),
                (repoId, newValue) => _audioRepository.SetFormFactor(repoId, newValue),
                FORM_FACTOR_SETTING,
                _analyticsService
            );
        }

        /// <summary>
        /// Thresholds are checked from the lowest up. A level at or below SOFT is Soft, a level
        /// above SOFT up to BALANCED is Balanced, and anything higher is Extreme, including values
        /// beyond EXTREME. A level just above SOFT therefore reads as Balanced, and a NaN level
        /// fails both comparisons and reads as Extreme.
        /// </summary>
        private static LoudnessType LoudnessLevelToLoudnessType(float loudnessLevel)
        {
            if (loudnessLevel <= Constants.RenderEffectsService.SmartVolumeLevel.SOFT)
            {
                return LoudnessType.Soft;
            }

            if (loudnessLevel <= Constants.RenderEffectsService.SmartVolumeLevel.BALANCED)
            {
                return LoudnessType.Balanced;
            }

            return LoudnessType.Extreme;
        }

        /// <summary>
        /// Each type maps to its exact constant. Reading that level back through
        /// LoudnessLevelToLoudnessType returns the same type only if SOFT &lt; BALANCED &lt;
        /// EXTREME; with BALANCED at or below SOFT, a stored Balanced would read back as Soft.
        /// </summary>
        private static float LoudnessTypeToLoudnessLevel(LoudnessType loudnessType)
        {
            switch (loudnessType)
            {
                case LoudnessType.Extreme:
                    return Constants.RenderEffectsService.SmartVolumeLevel.EXTREME;
                case LoudnessType.Balanced:
                    return Constants.RenderEffectsService.SmartVolumeLevel.BALANCED;
                case LoudnessType.Soft:
                    return Constants.RenderEffectsService.SmartVolumeLevel.SOFT;
                // Any other value, such as an integer cast to LoudnessType, is rejected rather
                // than mapped to a default level.
                default:
                    throw new ArgumentOutOfRangeException(nameof(loudnessType), loudnessType, "Unknown enum value");
            }
        }
    }
}
