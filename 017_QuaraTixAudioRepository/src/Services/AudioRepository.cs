/*
 * Maps each audio control (noise gate, noise reduction, echo-cancel device ids, stream
 * redirection, parametric EQ, bass/treble/voice effects, speaker channels) to a fixed AudioSetting
 * key, then reads or writes that key through the injected interop service for the given
 * repositoryId. Simple controls are one-line get/set pairs. EQ band controls first pick a render
 * or capture key table from the effect argument, then a key from the ten-slot filter enum using
 * private static switch helpers. Filter types are stored as ints 0–9 and converted both ways by a
 * paired mapping. The only shared state is the service reference set in the constructor, so calls
 * need no particular order.
 */
using System;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using static QuaraTix.Models.AudioSettings.Filter;
using FormFactor = QuaraTix.Models.AudioSettings.FormFactor;
using InteropFormFactor = QuaraTix.Interop.Services.Models.FormFactor;

namespace QuaraTix.AudioRepository.Services
{
    /// <summary>
    /// Keeps no cached values, so every getter asks the interop service again and reflects what any
    /// other writer has stored for that repositoryId since the last call.
    /// </summary>
    public class AudioRepository : IAudioRepository
    {
        /// <summary>
        /// Assigned only in the constructor, which rejects null, so every method can use it without
        /// a null check.
        /// </summary>
        private readonly IAudioSettingsInteropService _audioSettingsInteropService;
        /// <summary>
        /// Shared by all twenty ten-slot filter switches, so every unsupported slot produces the
        /// same ArgumentOutOfRangeException message whichever setting family was asked for.
        /// </summary>
        private const string ErrorMessageUnsupportedFilter = "Unsupported parametric eq filter";
        /// <summary>
        /// Used by both channel key helpers when the channel is null or is not one of the eight
        /// mapped speaker positions.
        /// </summary>
        private const string UnsupportedChannelErrorMessage = "Unsupported channel";
        /// <summary>
        /// Scalar getters all follow this shape: the generic type argument must match the type
        /// stored under the key (float here, bool or string elsewhere), because the interop service
        /// is asked for that type directly and no conversion happens in this class.
        /// </summary>
        public float GetAutomaticNoiseGateOffset(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseGateAutomaticOffsetDb);
        }

        public bool GetAutomaticNoiseGateState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseGateAutomatic);
        }

        /// <summary>
        /// Reads the CaptureEffectsState flag, which is a separate key from each per-effect flag
        /// such as CaptureNoiseGateState, so turning one off does not change the other's stored
        /// value.
        /// </summary>
        public bool GetGlobalCaptureState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureEffectsState);
        }

        public float GetImpactNoiseReductionAggressiveness(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseTransientAggressiveness);
        }

        public bool GetImpactNoiseReductionState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseTransientFilter);
        }

        /// <summary>
        /// The manual gate flag and threshold (CaptureNoiseGateState, CaptureNoiseGateThresholdDb)
        /// live under different keys from the automatic mode and its offset read above, so each
        /// pair reads back independently.
        /// </summary>
        public bool GetNoiseGateState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseGateState);
        }

        public float GetNoiseGateThreshold(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseGateThresholdDb);
        }

        public float GetNoiseReductionLevel(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseSuppressionLevel);
        }

        public bool GetNoiseReductionState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseSuppressionState);
        }

        public float GetVolumeStabilizerLevel(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureVolumeStabilizerLevel);
        }

        public bool GetVolumeStabilizerState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureVolumeStabilizerState);
        }

        /// <summary>
        /// Reads CaptureChatMicGainMonoLin, the capture-side key; the render-side chat mix gain
        /// lives under RenderChatMixGainLin and is read by GetChatMixGainLin further down.
        /// </summary>
        public float GetCaptureChatMixGainLin(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureChatMicGainMonoLin);
        }

        public bool GetNoiseCancelingState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseCancelingState);
        }

        public float GetNoiseCancelingMixFactor(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureAmbientNoiseCancelingMixFactor);
        }

        public bool GetAcousticEchoCancelingState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureAcousticEchoCancelingState);
        }

        /// <summary>
        /// The echo-cancel device id getters return whatever string is stored, with no parsing or
        /// null substitution in this class.
        /// </summary>
        public string GetAECGameDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECGameDeviceId);
        }

        public string GetAECChatRenderDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECChatRenderDeviceId);
        }

        public string GetAECMediaDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECMediaDeviceId);
        }

        public string GetAECAuxDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECAuxDeviceId);
        }
        /// <summary>
        /// Reads the AECGameDeviceId key, the same key GetAECGameDeviceId reads and
        /// SetAECMonitorDeviceId writes, so the monitor id and the game id are one stored value.
        /// </summary>
        public string GetAECMonitorDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECGameDeviceId);
        }

        /// <summary>
        /// Reads the AECChatRenderDeviceId key, the same one GetAECChatRenderDeviceId uses and
        /// SetAECStreamingDeviceId writes, so streaming and chat render share one stored id.
        /// </summary>
        public string GetAECStreamingDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.AECChatRenderDeviceId);
        }

        /// <summary>
        /// Setters pass the argument straight to the interop service under one key; no range check
        /// or clamping happens here, so any bounds on the value must be applied by the caller or by
        /// the service.
        /// </summary>
        public void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseGateAutomatic, isAutomatic);
        }

        public void SetGlobalCaptureState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureEffectsState, isEnabled);
        }

        public void SetImpactNoiseReductionAggressiveness(string repositoryId, float value)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseTransientAggressiveness, value);
        }

        public void SetImpactNoiseReductionState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseTransientFilter, isEnabled);
        }

        /// <summary>
        /// Writes the offset key read by GetAutomaticNoiseGateOffset; the automatic flag is stored
        /// separately, so this can be set whether or not automatic mode is on.
        /// </summary>
        public void SetAutomaticNoiseGateOffset(string repositoryId, float offSet)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseGateAutomaticOffsetDb, offSet);
        }

        public void SetNoiseGateState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseGateState, isEnabled);
        }

        public void SetNoiseGateThreshold(string repositoryId, float threshold)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseGateThresholdDb, threshold);
        }

        public void SetNoiseReductionLevel(string repositoryId, float level)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureNoiseSuppressionLevel, level);
        }

        public void SetNoiseReductionState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseSuppressionState, isEnabled);
        }

        public void SetVolumeStabilizerLevel(string repositoryId, float level)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureVolumeStabilizerLevel, level);
        }

        public void SetVolumeStabilizerState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureVolumeStabilizerState, isEnabled);
        }

        /// <summary>
        /// Writes the capture key read by GetCaptureChatMixGainLin; it does not touch
        /// RenderChatMixGainLin.
        /// </summary>
        public void SetCaptureChatMixGainLin(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureChatMicGainMonoLin, linearGain);
        }

        public void SetNoiseCancelingState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureNoiseCancelingState, isEnabled);
        }

        public void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureAmbientNoiseCancelingMixFactor, mixFactor);
        }

        public void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureAcousticEchoCancelingState, isEnabled);
        }

        /// <summary>
        /// Writes only the game slot and leaves the aux and media ids as they are, unlike
        /// SetAECMonitorDeviceId, which writes the same slot and also clears those two.
        /// </summary>
        public void SetAECGameDeviceId(string repositoryId, string deviceId)
        {
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECGameDeviceId, deviceId);
        }

        public void SetAECChatRenderDeviceId(string repositoryId, string deviceId)
        {
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECChatRenderDeviceId, deviceId);
        }

        public void SetAECMediaDeviceId(string repositoryId, string deviceId)
        {
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECMediaDeviceId, deviceId);
        }

        public void SetAECAuxDeviceId(string repositoryId, string deviceId)
        {
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECAuxDeviceId, deviceId);
        }

        /// <summary>
        /// Three separate writes in this order, not one atomic change: if the first write throws,
        /// the clears are skipped, and a later SetAECGameDeviceId or SetAECMonitorDeviceId call
        /// overwrites the same game-slot value.
        /// </summary>
        public void SetAECMonitorDeviceId(string repositoryId, string deviceId)
        {
            //monitor = game
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECGameDeviceId, deviceId);

            //clear others
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECAuxDeviceId, string.Empty);
            // After a successful call, GetAECAuxDeviceId and GetAECMediaDeviceId read back
            // string.Empty, not null.
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECMediaDeviceId, string.Empty);
        }

        /// <summary>
        /// Mirrors SetAECMonitorDeviceId but targets the chat render slot. Aux and media are
        /// cleared afterwards, while the game slot keeps its previous value.
        /// </summary>
        public void SetAECStreamingDeviceId(string repositoryId, string deviceId)
        {
            //streaming = chatRender
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECChatRenderDeviceId, deviceId);

            //clear others
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECAuxDeviceId, string.Empty);
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.AECMediaDeviceId, string.Empty);
        }

        /// <summary>
        /// Capture-side stream redirection has two parallel sets of keys, the unsuffixed one and
        /// the one ending in 2, each with its own state, device id, linear gain and mute, so the
        /// two routes read and write independently.
        /// </summary>
        public bool GetStreamRedirectionChatState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatState);
        }

        public string GetStreamRedirectionChatDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.CaptureStreamRedirectionChatDeviceId);
        }

        public float GetStreamRedirectionChatLinearGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureStreamRedirectionChatLinearGain);
        }

        public bool GetStreamRedirectionChatMute(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatMute);
        }

        public bool GetStreamRedirectionChatState2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatState2);
        }

        public string GetStreamRedirectionChatDeviceId2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.CaptureStreamRedirectionChatDeviceId2);
        }

        public float GetStreamRedirectionChatLinearGain2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureStreamRedirectionChatLinearGain2);
        }

        public bool GetStreamRedirectionChatMute2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatMute2);
        }

        public void SetStreamRedirectionChatState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatState, isEnabled);
        }

        public void SetStreamRedirectionChatDeviceId(string repositoryId, string deviceId)
        {
            // The null-coalescing operator stores string.Empty when deviceId is null, so
            // GetStreamRedirectionChatDeviceId reads back an empty string rather than null in that
            // case.
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.CaptureStreamRedirectionChatDeviceId, deviceId ?? string.Empty);
        }

        public void SetStreamRedirectionChatLinearGain(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureStreamRedirectionChatLinearGain, linearGain);
        }

        public void SetStreamRedirectionChatMute(string repositoryId, bool isMuted)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatMute, isMuted);
        }

        public void SetStreamRedirectionChatState2(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatState2, isEnabled);
        }

        public void SetStreamRedirectionChatDeviceId2(string repositoryId, string deviceId)
        {
            // Unlike the unsuffixed setter, the argument is passed as given, with no null-to-empty
            // substitution.
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.CaptureStreamRedirectionChatDeviceId2, deviceId);
        }

        public void SetStreamRedirectionChatLinearGain2(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureStreamRedirectionChatLinearGain2, linearGain);
        }

        public void SetStreamRedirectionChatMute2(string repositoryId, bool isMuted)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.CaptureStreamRedirectionChatMute2, isMuted);
        }

        /// <summary>
        /// Resolves the slot to a capture filter-type key, reads the stored int and converts it to
        /// FilterType. For example, Filter3 reads CaptureParametricEQMidFilter; if that holds 2,
        /// the result is HighShelving. The switch lists the same keys as
        /// GetCaptureFilterTypeAudioSetting, which SetFilterType uses, so a type written for a slot
        /// reads back from that same slot.
        /// </summary>
        public FilterType GetCaptureFilterType(string repositoryId, ParametricEQFilter filter)
        {
            // Every non-throwing branch assigns this, which satisfies definite assignment before
            // the read below.
            AudioSetting filterTypeAudioSetting;
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQLowFilter;
                    break;
                case ParametricEQFilter.Filter2:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQLowMidFilter;
                    break;
                case ParametricEQFilter.Filter3:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQMidFilter;
                    break;
                case ParametricEQFilter.Filter4:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQPresenceFilter;
                    break;
                case ParametricEQFilter.Filter5:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQHighMidFilter;
                    break;
                case ParametricEQFilter.Filter6:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQHighFilter;
                    break;
                case ParametricEQFilter.Filter7:
                    // Slots 7 to 10 map to the low, low-mid, mid and presence keys with a 2
                    // suffix, so there are ten slots in all; no high-mid or high key with that
                    // suffix appears in any mapping here.
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQLowFilter2;
                    break;
                case ParametricEQFilter.Filter8:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQLowMidFilter2;
                    break;
                case ParametricEQFilter.Filter9:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQMidFilter2;
                    break;
                case ParametricEQFilter.Filter10:
                    filterTypeAudioSetting = AudioSetting.CaptureParametricEQPresenceFilter2;
                    break;
                default:
                    // A ParametricEQFilter value outside Filter1–Filter10, such as an out-of-range
                    // integer cast to the enum, throws here before the interop service is called.
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }

            // This can fail in two places: the service read itself, and GetFilterTypeFromFilterID,
            // which throws ArgumentOutOfRangeException if the stored int is outside 0 to 9.
            return GetFilterTypeFromFilterID(_audioSettingsInteropService.GetSettingValue<int>(repositoryId, filterTypeAudioSetting));

        }

        /// <summary>
        /// The five capture helpers (state, Q factor, frequency, gain, filter type) list the slots
        /// in the same band order, so slot N means the same band in each; adding a band means
        /// extending all five plus the five render helpers and the two filter-type switches.
        /// </summary>
        private static AudioSetting GetCaptureStateAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.CaptureParametricEQLowState;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.CaptureParametricEQLowMidState;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.CaptureParametricEQMidState;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.CaptureParametricEQPresenceState;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.CaptureParametricEQHighMidState;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.CaptureParametricEQHighState;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.CaptureParametricEQLowState2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.CaptureParametricEQLowMidState2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.CaptureParametricEQMidState2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.CaptureParametricEQPresenceState2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Capture Q-factor key per slot, in the same band order as GetCaptureStateAudioSetting.
        /// </summary>
        private static AudioSetting GetCaptureQFactorAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.CaptureParametricEQLowQFactor;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.CaptureParametricEQLowMidQFactor;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.CaptureParametricEQMidQFactor;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.CaptureParametricEQPresenceQFactor;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.CaptureParametricEQHighMidQFactor;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.CaptureParametricEQHighQFactor;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.CaptureParametricEQLowQFactor2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.CaptureParametricEQLowMidQFactor2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.CaptureParametricEQMidQFactor2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.CaptureParametricEQPresenceQFactor2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Capture frequency key per slot, in the same band order as the other capture helpers.
        /// </summary>
        private static AudioSetting GetCaptureFreqAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.CaptureParametricEQLowFreq;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.CaptureParametricEQLowMidFreq;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.CaptureParametricEQMidFreq;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.CaptureParametricEQPresenceFreq;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.CaptureParametricEQHighMidFreq;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.CaptureParametricEQHighFreq;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.CaptureParametricEQLowFreq2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.CaptureParametricEQLowMidFreq2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.CaptureParametricEQMidFreq2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.CaptureParametricEQPresenceFreq2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Capture gain key per slot, in the same band order as the other capture helpers.
        /// </summary>
        private static AudioSetting GetCaptureGainAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.CaptureParametricEQLowGain;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.CaptureParametricEQLowMidGain;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.CaptureParametricEQMidGain;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.CaptureParametricEQPresenceGain;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.CaptureParametricEQHighMidGain;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.CaptureParametricEQHighGain;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.CaptureParametricEQLowGain2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.CaptureParametricEQLowMidGain2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.CaptureParametricEQMidGain2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.CaptureParametricEQPresenceGain2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Capture filter-type key per slot, used by SetFilterType on the write path. Its entries
        /// match the inline switch in GetCaptureFilterType.
        /// </summary>
        private static AudioSetting GetCaptureFilterTypeAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.CaptureParametricEQLowFilter;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.CaptureParametricEQLowMidFilter;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.CaptureParametricEQMidFilter;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.CaptureParametricEQPresenceFilter;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.CaptureParametricEQHighMidFilter;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.CaptureParametricEQHighFilter;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.CaptureParametricEQLowFilter2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.CaptureParametricEQLowMidFilter2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.CaptureParametricEQMidFilter2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.CaptureParametricEQPresenceFilter2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// The only constructor; a null service throws ArgumentNullException immediately instead of
        /// failing on the first get or set.
        /// </summary>
        public AudioRepository(IAudioSettingsInteropService audioRepositoryInteropService)
        {
            _audioSettingsInteropService = audioRepositoryInteropService ?? throw new ArgumentNullException(nameof(audioRepositoryInteropService));
        }

        /// <summary>
        /// Reads AECFormFactor as an int, casts it to the interop FormFactor enum, then converts it
        /// with FormFactorExtensions.ToModel. A C# enum cast does not check that the int is a
        /// defined member, so any stored int reaches ToModel.
        /// </summary>
        public FormFactor GetFormFactor(string repositoryId)
        {
            return FormFactorExtensions.ToModel((InteropFormFactor)_audioSettingsInteropService.GetSettingValue<int>(repositoryId, AudioSetting.AECFormFactor));
        }

        /// <summary>
        /// The reverse path of GetFormFactor: the model value is converted to the interop enum,
        /// then stored as its underlying int under AECFormFactor.
        /// </summary>
        public void SetFormFactor(string repositoryId, FormFactor newValue)
        {
            int newValueAsInt = (int)FormFactorExtensions.ToInterop(newValue);
            _audioSettingsInteropService.SetSettingValue<int>(repositoryId, AudioSetting.AECFormFactor, newValueAsInt);
        }

        /// <summary>
        /// Only ParametricEQEffect.Render selects the render key; every other effect value falls to
        /// the capture key.
        /// </summary>
        public bool GetParametricEQState(string repositoryId, ParametricEQEffect effect)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, effect == ParametricEQEffect.Render ? AudioSetting.RenderParametricEQState : AudioSetting.CaptureParametricEQState);

        }

        /// <summary>
        /// The per-filter getters and setters all work in two steps: choose the render or capture
        /// helper from the effect (anything not Render means capture), then resolve the slot, which
        /// throws for an unsupported filter before the service is touched.
        /// </summary>
        public bool GetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderStateAudioSetting(filter) : GetCaptureStateAudioSetting(filter);
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, audioSetting);
        }

        /// <summary>
        /// Float read; the Q factor is returned as stored, with no unit conversion.
        /// </summary>
        public float GetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderQFactorAudioSetting(filter) : GetCaptureQFactorAudioSetting(filter);
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, audioSetting);
        }

        public float GetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderFreqAudioSetting(filter) : GetCaptureFreqAudioSetting(filter);
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, audioSetting);
        }

        public float GetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderGainAudioSetting(filter) : GetCaptureGainAudioSetting(filter);
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, audioSetting);

        }

        /// <summary>
        /// Forwards to the public GetRenderFilterType or GetCaptureFilterType, so the stored int is
        /// decoded and can throw for values outside 0 to 9, as described there.
        /// </summary>
        public FilterType GetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect)
        {
            if (effect == ParametricEQEffect.Render)
            {
                return GetRenderFilterType(repositoryId, filter);
            }
            else
            {
                return GetCaptureFilterType(repositoryId, filter);
            }
        }

        /// <summary>
        /// Writes only the whole-EQ enable flag for the chosen side; the per-slot state flags
        /// written by SetFilterState are separate keys and keep their values.
        /// </summary>
        public void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, effect == ParametricEQEffect.Render ? AudioSetting.RenderParametricEQState : AudioSetting.CaptureParametricEQState, isEnabled);
        }

        /// <summary>
        /// Same render-or-capture choice as GetFilterState, so a value written here reads back
        /// through GetFilterState with the same filter and effect.
        /// </summary>
        public void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderStateAudioSetting(filter) : GetCaptureStateAudioSetting(filter);
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, audioSetting, filterState);
        }

        public void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderQFactorAudioSetting(filter) : GetCaptureQFactorAudioSetting(filter);
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, audioSetting, qFactor);
        }

        public void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderFreqAudioSetting(filter) : GetCaptureFreqAudioSetting(filter);
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, audioSetting, frequency);
        }

        public void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain)
        {
            AudioSetting audioSetting = (effect == ParametricEQEffect.Render) ? GetRenderGainAudioSetting(filter) : GetCaptureGainAudioSetting(filter);
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, audioSetting, gain);
        }

        /// <summary>
        /// Converts the type to its stored int first. For example, HighPass gives 4, which is
        /// written to the slot's type key and read back later as HighPass. An unmapped type gives
        /// -1; then nothing is written and no exception is thrown.
        /// </summary>
        public void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType)
        {
            var converted = GetFilterIdFromFilterType(filterType);
            // Because the slot lookup happens only inside this branch, an unsupported filter slot
            // combined with an unmapped type returns quietly instead of throwing.
            if (converted >= 0)
            {
                AudioSetting filterTypeAudioSetting = (effect == ParametricEQEffect.Render) ? GetRenderFilterTypeAudioSetting(filter) : GetCaptureFilterTypeAudioSetting(filter);
                _audioSettingsInteropService.SetSettingValue<int>(repositoryId, filterTypeAudioSetting, converted);
            }
        }

        /// <summary>
        /// Encodes FilterType as the int stored in the filter-type settings (PeakingEQ 0 through
        /// ByPass 9). It must stay the exact inverse of GetFilterTypeFromFilterID, or a written
        /// type would read back as a different one.
        /// </summary>
        private static int GetFilterIdFromFilterType(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.PeakingEQ:
                    return 0 ;
                case FilterType.LowShelving:
                    return 1;
                case FilterType.HighShelving:
                    return 2;
                case FilterType.LowPass:
                    return 3;
                case FilterType.HighPass:
                    return 4;
                case FilterType.BandPassPeakQ:
                    return 5;
                case FilterType.NotchFilter:
                    return 6;
                case FilterType.BandPassPeak0dB:
                    return 7;
                case FilterType.AllPass:
                    return 8;
                case FilterType.ByPass:
                    return 9;
                // -1 is the not-mapped marker that SetFilterType checks for; it is never stored.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Decodes a stored filter-type int, the inverse of GetFilterIdFromFilterType: 0 gives
        /// PeakingEQ, 4 gives HighPass, 9 gives ByPass.
        /// </summary>
        private static FilterType GetFilterTypeFromFilterID(int filterID)
        {
            switch (filterID)
            {
                case 0:
                    return FilterType.PeakingEQ ;
                case 1:
                    return FilterType.LowShelving;
                case 2:
                    return FilterType.HighShelving;
                case 3:
                    return FilterType.LowPass;
                case 4:
                    return FilterType.HighPass;
                case 5:
                    return FilterType.BandPassPeakQ;
                case 6:
                    return FilterType.NotchFilter;
                case 7:
                    return FilterType.BandPassPeak0dB;
                case 8:
                    return FilterType.AllPass;
                case 9:
                    return FilterType.ByPass;
                // Any stored int outside 0 to 9, including -1, surfaces as
                // ArgumentOutOfRangeException to every filter-type getter.
                default:
                    throw new ArgumentOutOfRangeException(nameof(filterID), filterID, "Unsupported EQ filter type");
            }
        }

        /// <summary>
        /// Render-side effect getters follow the same single-key pattern as the capture ones, each
        /// with the type argument matching the stored value.
        /// </summary>
        public float GetBassBoostGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsBassBoostGain);
        }

        public bool GetBassBoostState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsBassBoostState);
        }

        public float GetGeneralGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsGeneralGainDb);
        }

        /// <summary>
        /// Reads CaptureReverbAmountDB, a capture-side key, even though it sits among the render
        /// getters; SetReverbGainDB writes the same key.
        /// </summary>
        public float GetReverbGainDB(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.CaptureReverbAmountDB);
        }

        public bool GetGlobalRenderState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsState);
        }

        public float GetSmartVolumeLevel(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsSmartVolumeScale);
        }

        public bool GetSmartVolumeState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsSmartVolumeState);
        }

        /// <summary>
        /// Reads only the render-side loudness key, while SetSmartVolumeLoudnessLevel also writes a
        /// second key that no getter here reads.
        /// </summary>
        public float GetSmartVolumeLoudnessLevel(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsSmartVolumeLoudnessScale);
        }

        public float GetTrebleBoostGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsTrebleBoostGain);
        }

        public bool GetTrebleBoostState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsTrebleBoostState);
        }

        public float GetVoiceClarityGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsVoiceClarityGain);
        }

        public bool GetVoiceClarityState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsVoiceClarityState);
        }

        /// <summary>
        /// Render-side stream redirection, like the capture side, has an unsuffixed set of keys and
        /// a set ending in 2, each holding state, device id, linear gain and mute independently.
        /// </summary>
        public bool GetStreamRedirectionState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionState);
        }

        public string GetStreamRedirectionDeviceId(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.RenderStreamRedirectionDeviceId);
        }

        public float GetStreamRedirectionLinearGain(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderStreamRedirectionLinearGain);
        }

        public bool GetStreamRedirectionMute(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionMute);
        }

        public bool GetStreamRedirectionState2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionState2);
        }

        public string GetStreamRedirectionDeviceId2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<string>(repositoryId, AudioSetting.RenderStreamRedirectionDeviceId2);
        }

        public float GetStreamRedirectionLinearGain2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderStreamRedirectionLinearGain2);
        }

        public bool GetStreamRedirectionMute2(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionMute2);
        }

        public bool GetVirtualSurroundState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderVirtualSurroundState);
        }

        /// <summary>
        /// Reads RenderChatMixGainLin, the render counterpart of GetCaptureChatMixGainLin; the two
        /// keys are independent.
        /// </summary>
        public float GetChatMixGainLin(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, AudioSetting.RenderChatMixGainLin);
        }

        /// <summary>
        /// The non-nullable Channel converts implicitly to the helper's Channel? parameter, so only
        /// an unmapped channel value can make the helper throw here.
        /// </summary>
        public float GetChannelPosition(string repositoryId, Channel channel)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, GetChannelPositionAudioSetting(channel));
        }

        /// <summary>
        /// Uses the gain-key helper, which maps the same eight channels as the position helper but
        /// to separate gain keys.
        /// </summary>
        public float GetChannelGain(string repositoryId, Channel channel)
        {
            return _audioSettingsInteropService.GetSettingValue<float>(repositoryId, GetChannelGainAudioSetting(channel));
        }

        public bool GetAdvancedSurroundState(string repositoryId)
        {
            return _audioSettingsInteropService.GetSettingValue<bool>(repositoryId, AudioSetting.RenderAdvancedSurroundState);
        }

        /// <summary>
        /// Render setters write one key each and do no range checking, except
        /// SetSmartVolumeLoudnessLevel, which writes two.
        /// </summary>
        public void SetBassBoostGain(string repositoryId, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsBassBoostGain, gain);
        }

        public void SetBassBoostState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsBassBoostState,
                isEnabled);
        }

        public void SetGeneralGain(string repositoryId, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsGeneralGainDb,
                gain);
        }

        /// <summary>
        /// Writes the capture-side reverb key read by GetReverbGainDB.
        /// </summary>
        public void SetReverbGainDB(string repositoryId, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.CaptureReverbAmountDB,
                gain);
        }

        public void SetGlobalRenderState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsState, isEnabled);
        }

        public void SetSmartVolumeLevel(string repositoryId, float level)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsSmartVolumeScale, level);
        }

        public void SetSmartVolumeState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsSmartVolumeState, isEnabled);
        }

        /// <summary>
        /// Writes the same value under two keys, render first, so the two normally stay equal; if
        /// the first write throws, the second is skipped and the keys can differ.
        /// </summary>
        public void SetSmartVolumeLoudnessLevel(string repositoryId, float loudnessLevel)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsSmartVolumeLoudnessScale, loudnessLevel);

            // MediaSources support
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.MixSmartVolumeLoudnessScale, loudnessLevel);
        }

        public void SetTrebleBoostGain(string repositoryId, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsTrebleBoostGain, gain);
        }

        public void SetTrebleBoostState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsTrebleBoostState, isEnabled);
        }

        public void SetVoiceClarityGain(string repositoryId, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderEffectsVoiceClarityGain, gain);
        }

        public void SetVoiceClarityState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderEffectsVoiceClarityState, isEnabled);
        }

        public void SetStreamRedirectionState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionState, isEnabled);
        }

        /// <summary>
        /// Null becomes string.Empty, so GetStreamRedirectionDeviceId reads back an empty string
        /// rather than null.
        /// </summary>
        public void SetStreamRedirectionDeviceId(string repositoryId, string deviceId)
        {
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.RenderStreamRedirectionDeviceId, deviceId ?? string.Empty);
        }

        public void SetStreamRedirectionLinearGain(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderStreamRedirectionLinearGain, linearGain);
        }

        public void SetStreamRedirectionMute(string repositoryId, bool isMuted)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionMute, isMuted);
        }

        public void SetStreamRedirectionState2(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionState2, isEnabled);
        }

        public void SetStreamRedirectionDeviceId2(string repositoryId, string deviceId)
        {
            // Passes deviceId as given, with no null-to-empty substitution, unlike
            // SetStreamRedirectionDeviceId.
            _audioSettingsInteropService.SetSettingValue<string>(repositoryId, AudioSetting.RenderStreamRedirectionDeviceId2, deviceId);
        }

        public void SetStreamRedirectionLinearGain2(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderStreamRedirectionLinearGain2, linearGain);
        }

        public void SetStreamRedirectionMute2(string repositoryId, bool isMuted)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderStreamRedirectionMute2, isMuted);
        }

        public void SetVirtualSurroundState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderVirtualSurroundState, isEnabled);
        }

        /// <summary>
        /// Writes RenderChatMixGainLin only; the capture-side value set by SetCaptureChatMixGainLin
        /// is unaffected.
        /// </summary>
        public void SetChatMixGainLin(string repositoryId, float linearGain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, AudioSetting.RenderChatMixGainLin,
                linearGain);
        }

        /// <summary>
        /// The key is resolved before the write, so an unmapped channel throws and nothing is
        /// stored.
        /// </summary>
        public void SetChannelPosition(string repositoryId, Channel channel, float position)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, GetChannelPositionAudioSetting(channel),
                position);
        }

        /// <summary>
        /// Same resolve-then-write order as SetChannelPosition, but with the channel's gain key.
        /// </summary>
        public void SetChannelGain(string repositoryId, Channel channel, float gain)
        {
            _audioSettingsInteropService.SetSettingValue<float>(repositoryId, GetChannelGainAudioSetting(channel),
                gain);
        }

        /// <summary>
        /// Render counterpart of GetCaptureFilterType. For example, Filter10 reads
        /// RenderParametricEQPresenceFilter2 and decodes its int, and an unsupported slot throws
        /// before the read. It is also called through GetFilterType when the effect is Render.
        /// </summary>
        public FilterType GetRenderFilterType(string repositoryId, ParametricEQFilter filter)
        {
            AudioSetting filterTypeAudioSetting;
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQLowFilter;
                    break;
                case ParametricEQFilter.Filter2:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQLowMidFilter;
                    break;
                case ParametricEQFilter.Filter3:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQMidFilter;
                    break;
                case ParametricEQFilter.Filter4:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQPresenceFilter;
                    break;
                case ParametricEQFilter.Filter5:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQHighMidFilter;
                    break;
                case ParametricEQFilter.Filter6:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQHighFilter;
                    break;
                case ParametricEQFilter.Filter7:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQLowFilter2;
                    break;
                case ParametricEQFilter.Filter8:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQLowMidFilter2;
                    break;
                case ParametricEQFilter.Filter9:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQMidFilter2;
                    break;
                case ParametricEQFilter.Filter10:
                    filterTypeAudioSetting = AudioSetting.RenderParametricEQPresenceFilter2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }

            return GetFilterTypeFromFilterID(_audioSettingsInteropService.GetSettingValue<int>(repositoryId, filterTypeAudioSetting));
        }

        public void SetAdvancedSurroundState(string repositoryId, bool isEnabled)
        {
            _audioSettingsInteropService.SetSettingValue<bool>(repositoryId, AudioSetting.RenderAdvancedSurroundState, isEnabled);
        }

        /// <summary>
        /// Public and nullable, so callers can resolve a key without a repository call. A null
        /// channel skips the switch, and a non-null value outside the eight cases falls out of it;
        /// both reach the throw below.
        /// </summary>
        public AudioSetting GetChannelPositionAudioSetting(Channel? channel)
        {
            if (channel != null)
            {
                // A switch on a nullable enum matches the constant cases against the underlying
                // value; since null was excluded above, no case needs to handle it.
                switch (channel)
                {
                    case Channel.FrontLeft:
                        return AudioSetting.RenderSpeakerFrontLeftChannelPosition;
                    case Channel.FrontRight:
                        return AudioSetting.RenderSpeakerFrontRightChannelPosition;
                    case Channel.Center:
                        return AudioSetting.RenderSpeakerFrontCenterChannelPosition;
                    case Channel.SubWoofer:
                        // SubWoofer maps to the low-frequency-effects position key; there is no
                        // separately named subwoofer key.
                        return AudioSetting.RenderSpeakerLowFrequencyEffectsChannelPosition;
                    case Channel.RearLeft:
                        return AudioSetting.RenderSpeakerRearLeftChannelPosition;
                    case Channel.RearRight:
                        return AudioSetting.RenderSpeakerRearRightChannelPosition;
                    case Channel.SideLeft:
                        return AudioSetting.RenderSpeakerSideLeftChannelPosition;
                    case Channel.SideRight:
                        return AudioSetting.RenderSpeakerSideRightChannelPosition;
                }
            }

            // Reached for null or any unmapped channel, so a method that uses this helper never
            // returns a fallback key.
            throw new ArgumentOutOfRangeException(nameof(channel), channel, UnsupportedChannelErrorMessage);
        }

        /// <summary>
        /// Same guard and fall-through shape as GetChannelPositionAudioSetting, with gain keys;
        /// keep the channel lists of the two helpers in step so position and gain support the same
        /// channels.
        /// </summary>
        public AudioSetting GetChannelGainAudioSetting(Channel? channel)
        {
            if (channel != null)
            {
                switch (channel)
                {
                    case Channel.FrontLeft:
                        return AudioSetting.RenderSpeakerFrontLeftGain;
                    case Channel.FrontRight:
                        return AudioSetting.RenderSpeakerFrontRightGain;
                    case Channel.Center:
                        return AudioSetting.RenderSpeakerFrontCenterGain;
                    case Channel.SubWoofer:
                        return AudioSetting.RenderSpeakerLowFrequencyEffectsGain;
                    case Channel.RearLeft:
                        return AudioSetting.RenderSpeakerRearLeftGain;
                    case Channel.RearRight:
                        return AudioSetting.RenderSpeakerRearRightGain;
                    case Channel.SideLeft:
                        return AudioSetting.RenderSpeakerSideLeftGain;
                    case Channel.SideRight:
                        return AudioSetting.RenderSpeakerSideRightGain;
                }
            }
            throw new ArgumentOutOfRangeException(nameof(channel), channel, UnsupportedChannelErrorMessage);
        }


        /// <summary>
        /// Render per-slot state keys, in the same band order as the capture helpers, so slot N
        /// refers to the same band on both sides.
        /// </summary>
        private static AudioSetting GetRenderStateAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.RenderParametricEQLowState;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.RenderParametricEQLowMidState;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.RenderParametricEQMidState;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.RenderParametricEQPresenceState;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.RenderParametricEQHighMidState;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.RenderParametricEQHighState;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.RenderParametricEQLowState2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.RenderParametricEQLowMidState2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.RenderParametricEQMidState2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.RenderParametricEQPresenceState2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Render Q-factor key per slot, in the same band order as GetRenderStateAudioSetting.
        /// </summary>
        private static AudioSetting GetRenderQFactorAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.RenderParametricEQLowQFactor;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.RenderParametricEQLowMidQFactor;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.RenderParametricEQMidQFactor;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.RenderParametricEQPresenceQFactor;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.RenderParametricEQHighMidQFactor;
                case ParametricEQFilter.Filter6 :
                    return AudioSetting.RenderParametricEQHighQFactor;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.RenderParametricEQLowQFactor2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.RenderParametricEQLowMidQFactor2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.RenderParametricEQMidQFactor2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.RenderParametricEQPresenceQFactor2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Render frequency key per slot, in the same band order as the other render helpers.
        /// </summary>
        private static AudioSetting GetRenderFreqAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.RenderParametricEQLowFreq;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.RenderParametricEQLowMidFreq;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.RenderParametricEQMidFreq;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.RenderParametricEQPresenceFreq;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.RenderParametricEQHighMidFreq;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.RenderParametricEQHighFreq;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.RenderParametricEQLowFreq2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.RenderParametricEQLowMidFreq2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.RenderParametricEQMidFreq2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.RenderParametricEQPresenceFreq2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Render gain key per slot, in the same band order as the other render helpers.
        /// </summary>
        private static AudioSetting GetRenderGainAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.RenderParametricEQLowGain;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.RenderParametricEQLowMidGain;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.RenderParametricEQMidGain;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.RenderParametricEQPresenceGain;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.RenderParametricEQHighMidGain;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.RenderParametricEQHighGain;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.RenderParametricEQLowGain2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.RenderParametricEQLowMidGain2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.RenderParametricEQMidGain2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.RenderParametricEQPresenceGain2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }
        /// <summary>
        /// Render filter-type key per slot, used by SetFilterType. Its entries match the inline
        /// switch in GetRenderFilterType, so writes and reads of a slot's type use the same key.
        /// </summary>
        private static AudioSetting GetRenderFilterTypeAudioSetting(ParametricEQFilter filter)
        {
            switch (filter)
            {
                case ParametricEQFilter.Filter1:
                    return AudioSetting.RenderParametricEQLowFilter;
                case ParametricEQFilter.Filter2:
                    return AudioSetting.RenderParametricEQLowMidFilter;
                case ParametricEQFilter.Filter3:
                    return AudioSetting.RenderParametricEQMidFilter;
                case ParametricEQFilter.Filter4:
                    return AudioSetting.RenderParametricEQPresenceFilter;
                case ParametricEQFilter.Filter5:
                    return AudioSetting.RenderParametricEQHighMidFilter;
                case ParametricEQFilter.Filter6:
                    return AudioSetting.RenderParametricEQHighFilter;
                case ParametricEQFilter.Filter7:
                    return AudioSetting.RenderParametricEQLowFilter2;
                case ParametricEQFilter.Filter8:
                    return AudioSetting.RenderParametricEQLowMidFilter2;
                case ParametricEQFilter.Filter9:
                    return AudioSetting.RenderParametricEQMidFilter2;
                case ParametricEQFilter.Filter10:
                    return AudioSetting.RenderParametricEQPresenceFilter2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, ErrorMessageUnsupportedFilter);
            }
        }

    }
}
