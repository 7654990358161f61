/*
 * Applies render effect changes to an audio repository, one setting per method. Each public setter
 * passes EffectsServicesHelper the repository id, the new value, a lambda that reads the current
 * value from IAudioRepository, a lambda that writes the new one, a setting name constant and the
 * analytics service; that helper decides how these are used. The surround channel setters use the
 * selector variant so the channel reaches the repository calls, and they build their setting name
 * from the channel. Smart volume loudness is stored as a float level but exposed as LoudnessType,
 * and the two private helpers at the end convert between them.
 */
using System;
using System.Globalization;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.SmartVolume;
using static QuaraTix.Models.Constants.RenderEffectsService;
using IAnalyticsService = QuaraTix.Services.Interfaces.IAnalyticsService;

namespace QuaraTix.Services.AudioSettings
{
    using QuaraTix.Services.EffectsServicesHelper;

    public class RenderSettings : IRenderSettings
    {
        /// <summary>
        /// Each constant serves as the setting name for exactly one setter, while the two templates
        /// below are filled in per channel.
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
        /// Composite format templates where {0} receives the channel name, so each channel gets its
        /// own setting name.
        /// </summary>
        private const string VIRTUAL_SURROUND_CHANNEL_POSITION_SETTING_TEMPLATE = "{0}Position";
        private const string VIRTUAL_SURROUND_CHANNEL_GAIN_SETTING_TEMPLATE = "{0}Gain";

        /// <summary>
        /// Setters read and write the repository only inside the lambdas they pass to the helper,
        /// never directly.
        /// </summary>
        private readonly IAudioRepository _audioRepository;
        /// <summary>
        /// Setters never call this themselves; they only forward it to the helper on every update.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        public RenderSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        public void SetGlobalEnableState(string repositoryId, bool isEnabled)
        {
            // The global render state is a setting of its own, and none of the per-effect setters
            // below read or change it.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetGlobalRenderState(repoId),
                (repoId, newValue) => _audioRepository.SetGlobalRenderState(repoId, newValue),
                GLOBAL_RENDER_STATE_SETTING,
                _analyticsService);
        }

        public void SetBassBoostState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetBassBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostState(repoId, newValue),
                BASS_BOOST_STATE_SETTING,
                _analyticsService);
        }

        /// <summary>
        /// Gain and state are separate settings, so setting a gain leaves the on/off state as it
        /// is, and the reverse also holds.
        /// </summary>
        public void SetBassBoostGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, gain,
                repoId => _audioRepository.GetBassBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetBassBoostGain(repoId, newValue),
                BASS_BOOST_GAIN_SETTING,
                _analyticsService);
        }

        public void SetReverbGainDB(string repositoryId, float gain)
        {
            // Reverb has only a gain setter here, with no matching on/off state.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, gain,
                repoId => _audioRepository.GetReverbGainDB(repoId),
                (repoId, newValue) => _audioRepository.SetReverbGainDB(repoId, newValue),
                REVERB_GAIN_DB_SETTING,
                _analyticsService);
        }

        public void SetTrebleBoostGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, gain,
                repoId => _audioRepository.GetTrebleBoostGain(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostGain(repoId, newValue),
                TREBLE_BOOST_GAIN_SETTING,
                _analyticsService);
        }

        public void SetTrebleBoostState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetTrebleBoostState(repoId),
                (repoId, newValue) => _audioRepository.SetTrebleBoostState(repoId, newValue),
                TREBLE_BOOST_STATE_SETTING,
                _analyticsService);
        }

        public void SetVoiceClarityGain(string repositoryId, float gain)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, gain,
                repoId => _audioRepository.GetVoiceClarityGain(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityGain(repoId, newValue),
                VOICE_CLARITY_GAIN_SETTING,
                _analyticsService);
        }

        public void SetVoiceClarityState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetVoiceClarityState(repoId),
                (repoId, newValue) => _audioRepository.SetVoiceClarityState(repoId, newValue),
                VOICE_CLARITY_STATE_SETTING,
                _analyticsService);
        }

        public void SetSmartVolumeLevel(string repositoryId, float level)
        {
            // The smart volume level is written as a raw float through its own repository call,
            // separate from the loudness preset that SetSmartVolumeLoudness turns into a level.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, level,
                repoId => _audioRepository.GetSmartVolumeLevel(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeLevel(repoId, newValue),
                SMART_VOLUME_LEVEL_SETTING,
                _analyticsService);
        }

        public void SetSmartVolumeState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetSmartVolumeState(repoId),
                (repoId, newValue) => _audioRepository.SetSmartVolumeState(repoId, newValue),
                SMART_VOLUME_STATE_SETTING,
                _analyticsService);
        }

        public void SetSmartVolumeLoudness(string repositoryId, LoudnessType loudnessType)
        {
            // The helper works with LoudnessType values, so the reader converts the stored float
            // into a type and the writer converts the type back before storing it.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, loudnessType,
                repoId => LoudnessLevelToLoudnessType(_audioRepository.GetSmartVolumeLoudnessLevel(repoId)),
                (repoId, newValue) =>
                {
                    // An enum value outside Soft, Balanced and Extreme throws
                    // ArgumentOutOfRangeException here, before anything is written to the
                    // repository.
                    float loudnessLevel = LoudnessTypeToLoudnessLevel(newValue);
                    _audioRepository.SetSmartVolumeLoudnessLevel(repoId, loudnessLevel);
                },
                SMART_VOLUME_LOUDNESS_SETTING,
                _analyticsService);
        }

        public void SetGeneralGain(string repositoryId, float gain)
        {
            // General gain is a single float per repository id, with no on/off state.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, gain,
                repoId => _audioRepository.GetGeneralGain(repoId),
                (repoId, newValue) => _audioRepository.SetGeneralGain(repoId, newValue),
                GENERAL_GAIN_SETTING,
                _analyticsService);
        }

        public void SetVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetVirtualSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetVirtualSurroundState(repoId, newValue),
                VIRTUAL_SURROUND_STATE_SETTING,
                _analyticsService);
        }

        public void SetSurroundChannelPosition(string repositoryId, Channel channel, float position)
        {
            // For example, if channel.ToString() returns "Left", the name becomes "LeftPosition";
            // InvariantCulture keeps the formatting the same in every current culture.
            string virtualSourrondPosition = String.Format(CultureInfo.InvariantCulture,
                VIRTUAL_SURROUND_CHANNEL_POSITION_SETTING_TEMPLATE, channel.ToString());

            // The selector variant passes the channel through to the getter and setter, so each
            // channel's position is read and written on its own.
            EffectsServicesHelper.UpdateSettingValueWithSelector(repositoryId, position, channel,
                (repoId, selector) => _audioRepository.GetChannelPosition(repoId, selector),
                (repoId, selector, value) => _audioRepository.SetChannelPosition(repoId, selector, value),
                virtualSourrondPosition,
                _analyticsService);
        }

        public void SetSurroundChannelGain(string repositoryId, Channel channel, float gain)
        {
            // Same pattern as the position setter but with the Gain template, so "Left" would give
            // "LeftGain".
            string virtualSourrondGain = String.Format(CultureInfo.InvariantCulture,
                VIRTUAL_SURROUND_CHANNEL_GAIN_SETTING_TEMPLATE, channel.ToString());

            EffectsServicesHelper.UpdateSettingValueWithSelector(repositoryId, gain, channel,
                (repoId, selector) => _audioRepository.GetChannelGain(repoId, selector),
                (repoId, selector, value) => _audioRepository.SetChannelGain(repoId, selector, value),
                virtualSourrondGain,
                _analyticsService);
        }

        public void SetAdvancedVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            // Advanced surround is a separate state from SetVirtualSurroundState, and neither
            // setter touches the other.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, isEnabled,
                repoId => _audioRepository.GetAdvancedSurroundState(repoId),
                (repoId, newValue) => _audioRepository.SetAdvancedSurroundState(repoId, newValue),
                ADVANCED_VIRTUAL_SURROUND_STATE_SETTING,
                _analyticsService);
        }

        public void SetFormFactor(string repositoryId, FormFactor formFactor)
        {
            // The form factor goes to the repository unchanged, with none of the conversion used
            // for loudness.
            EffectsServicesHelper.UpdateSettingValue(repositoryId, formFactor,
                repoId => _audioRepository.GetFormFactor(repoId),
                (repoId, newValue) => _audioRepository.SetFormFactor(repoId, newValue),
                FORM_FACTOR_SETTING,
                _analyticsService);
        }

        /// <summary>
        /// Tests the thresholds in order: a level at most SmartVolumeLevel.SOFT is Soft, a level
        /// above that but at most BALANCED is Balanced, and every other value is Extreme. So every
        /// float maps to a type, and NaN fails both comparisons and becomes Extreme.
        /// </summary>
        private static LoudnessType LoudnessLevelToLoudnessType(float loudnessLevel)
        {
            if (loudnessLevel <= SmartVolumeLevel.SOFT)
            {
                return LoudnessType.Soft;
            }
            else if (loudnessLevel <= SmartVolumeLevel.BALANCED)
            {
                return LoudnessType.Balanced;
            }
            return LoudnessType.Extreme;
        }

        /// <summary>
        /// Each type maps exactly to its constant, so writing Balanced stores
        /// SmartVolumeLevel.BALANCED, which reads back as Balanced provided BALANCED is greater
        /// than SOFT.
        /// </summary>
        private static float LoudnessTypeToLoudnessLevel(LoudnessType loudnessType)
        {
            switch (loudnessType)
            {
                case LoudnessType.Extreme: return SmartVolumeLevel.EXTREME;
                case LoudnessType.Balanced: return SmartVolumeLevel.BALANCED;
                case LoudnessType.Soft: return SmartVolumeLevel.SOFT;
            }
            // Reached only for values outside the three named members, such as a LoudnessType cast
            // from an arbitrary integer.
            throw new ArgumentOutOfRangeException(nameof(loudnessType), loudnessType, "Unknown enum value");
        }
    }
}
