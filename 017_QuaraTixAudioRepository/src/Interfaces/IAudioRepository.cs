using QuaraTix.Models;
using AudioSettings = QuaraTix.Models.AudioSettings;
using QuaraTix.Interop.Services.Models;

namespace QuaraTix.AudioRepository.Interfaces
{
    public interface IAudioRepository
    {
        /// <summary>
        /// Get the device form factor.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        AudioSettings.FormFactor GetFormFactor(string repositoryId);

        /// <summary>
        /// Set the device form factor.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="newValue">The new form factor.</param>
        void SetFormFactor(string repositoryId, AudioSettings.FormFactor newValue);
        
        /// <summary>
        /// Get the level of bass boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetBassBoostGain(string repositoryId);
        
        /// <summary>
        /// Get the state of bass boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetBassBoostState(string repositoryId);

        /// <summary>
        /// Get the chat mix level.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetChatMixGainLin(string repositoryId);

        /// <summary>
        /// Get the general gain level.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetGeneralGain(string repositoryId);

        /// <summary>
        /// Get the state of global render.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetGlobalRenderState(string repositoryId);

        /// <summary>
        /// Get the level of reverb.
        /// </summary>
        float GetReverbGainDB(string repositoryId);

        /// <summary>
        /// Get the level of smart volume.
        /// </summary>
        float GetSmartVolumeLevel(string repositoryId);

        /// <summary>
        /// Get the state of smart volume.
        /// </summary>
        bool GetSmartVolumeState(string repositoryId);

        /// <summary>
        /// Get the level of loudness compensation.
        /// </summary>
        float GetSmartVolumeLoudnessLevel(string repositoryId);

        /// <summary>
        /// Get the level of treble boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetTrebleBoostGain(string repositoryId);

        /// <summary>
        /// Get the state of treble boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetTrebleBoostState(string repositoryId);

        /// <summary>
        /// Get the level of voice clarity.
        /// </summary>
        float GetVoiceClarityGain(string repositoryId);

        /// <summary>
        /// Get the state of voice clarity.
        /// </summary>
        bool GetVoiceClarityState(string repositoryId);

        /// <summary>
        /// Get the (source) state of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionState(string repositoryId);

        /// <summary>
        /// Get the (source) device id of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetStreamRedirectionDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) gain of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetStreamRedirectionLinearGain(string repositoryId);

        /// <summary>
        /// Get the (source) mute of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionMute(string repositoryId);

        /// <summary>
        /// Get the (source) state of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionState2(string repositoryId);

        /// <summary>
        /// Get the (source) device id of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetStreamRedirectionDeviceId2(string repositoryId);

        /// <summary>
        /// Get the (source) gain of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetStreamRedirectionLinearGain2(string repositoryId);

        /// <summary>
        /// Get the (source) mute of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionMute2(string repositoryId);

        /// <summary>
        /// Get the state of virtual surround.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetVirtualSurroundState(string repositoryId);

        /// <summary>
        /// Get the (source) position of input channel. 
        /// NOTE: INPUT GAIN ONLY, DOES NOT APPLY TO OUTPUTS
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="channel">The input channel.</param>
        float GetChannelPosition(string repositoryId, AudioSettings.Channel channel);

        /// <summary>
        /// Get the gain of input/output channel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="channel">The input channel.</param>
        float GetChannelGain(string repositoryId, AudioSettings.Channel channel);

        /// <summary>
        /// Get the state of advanced surround.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetAdvancedSurroundState(string repositoryId);

        /// <summary>
        /// Get the channel gain audio setting. 
        /// NOTE: INPUT GAIN ONLY, DOES NOT APPLY TO OUTPUTS
        /// </summary>
        /// <param name="channel">The input channel.</param>
        AudioSetting GetChannelGainAudioSetting(AudioSettings.Channel? channel);

        /// <summary>
        /// Get the channel position audio setting.
        /// NOTE: INPUT GAIN ONLY, DOES NOT APPLY TO OUTPUTS
        /// </summary>
        /// <param name="channel">The input channel.</param>
        AudioSetting GetChannelPositionAudioSetting(AudioSettings.Channel? channel);

        #region Setters

        /// <summary>
        /// Set the state of global render.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetGlobalRenderState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the state of bass boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetBassBoostState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of bass boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="gain">The new gain value.</param>
        void SetBassBoostGain(string repositoryId, float gain);

        /// <summary>
        /// Set the chat mix level.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The new linear gain value.</param>
        void SetChatMixGainLin(string repositoryId, float linearGain);

        /// <summary>
        /// Set the level of general gain.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="gain">The new gain value.</param>
        void SetGeneralGain(string repositoryId, float gain);

        /// <summary>
        /// Set the level of reverb.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="gain">The new gain value.</param>
        void SetReverbGainDB(string repositoryId, float gain);

        /// <summary>
        /// Set the state of treble boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetTrebleBoostState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of treble boost.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="gain">The new gain value.</param>
        void SetTrebleBoostGain(string repositoryId, float gain);

        /// <summary>
        /// Set the state of voice clarity.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetVoiceClarityState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of voice clarity.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="gain">The new gain value.</param>
        void SetVoiceClarityGain(string repositoryId, float gain);

        /// <summary>
        /// Set the state of smart volume.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetSmartVolumeState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of smart volume.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="level">The new level value.</param>
        void SetSmartVolumeLevel(string repositoryId, float level);

        /// <summary>
        /// Set the level of loudness compensation.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="loudnessLevel">The new value.</param>
        void SetSmartVolumeLoudnessLevel(string repositoryId, float loudnessLevel);

        /// <summary>
        /// Set the (source) state of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The (source) state of stream redirection.</param>
        void SetStreamRedirectionState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) device id of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The (source) device id of stream redirection.</param>
        void SetStreamRedirectionDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) linear gain of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The (source) gain of stream redirection.</param>
        void SetStreamRedirectionLinearGain(string repositoryId, float linearGain);
        
        /// <summary>
        /// Set the (source) mute of stream redirection.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isMuted">The (source) mute state of stream redirection.</param>
        void SetStreamRedirectionMute(string repositoryId, bool isMuted);

        /// <summary>
        /// Set the (source) state of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The (source) state of stream redirection 2.</param>
        void SetStreamRedirectionState2(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) device id of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The (source) device id of stream redirection 2.</param>
        void SetStreamRedirectionDeviceId2(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) linear gain of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The (source) gain of stream redirection 2.</param>
        void SetStreamRedirectionLinearGain2(string repositoryId, float linearGain);

        /// <summary>
        /// Set the (source) mute of stream redirection 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isMuted">The (source) mute state of stream redirection 2.</param>
        void SetStreamRedirectionMute2(string repositoryId, bool isMuted);

        /// <summary>
        /// Set the state of virtual surround.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state.</param>
        void SetVirtualSurroundState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) position of input channel.
        /// NOTE: INPUT GAIN ONLY, DOES NOT APPLY TO OUTPUTS
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="channel">The input channel.</param>
        /// <param name="position">The new channel position.</param>
        void SetChannelPosition(string repositoryId, AudioSettings.Channel channel, float position);

        /// <summary>
        /// Set the gain of input/output channel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="channel">The input channel.</param>
        /// <param name="gain">The new channel gain.</param>
        void SetChannelGain(string repositoryId, AudioSettings.Channel channel, float gain);
        
        /// <summary>
        /// Set the state of advanced surround.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state.</param>
        void SetAdvancedSurroundState(string repositoryId, bool isEnabled);

        #endregion

        #region ParaEQ

        /// <summary>
        /// Get the state of the parametric EQ effect.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        bool GetParametricEQState(string repositoryId, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Get the state of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        bool GetFilterState(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Get the Q Factor of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        float GetFilterQFactor(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Get the frequency of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        float GetFilterFrequency(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Get the gain of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        float GetFilterGain(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Get the type of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        AudioSettings.Filter.FilterType GetFilterType(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect);

        /// <summary>
        /// Set the state of the parametric EQ effect.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="isEnabled">The new state of the effect.</param>
        void SetParametricEQState(string repositoryId, AudioSettings.ParametricEQEffect effect, bool isEnabled);

        /// <summary>
        /// Set the state of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="filterState">The new state of the filter.</param>
        void SetFilterState(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect, bool filterState);

        /// <summary>
        /// Set the Q Factor of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="qFactor">The new Q Factor.</param>
        void SetFilterQFactor(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect, float qFactor);

        /// <summary>
        /// Set the frequency of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="frequency">The new frequency.</param>
        void SetFilterFrequency(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect, float frequency);
        
        /// <summary>
        /// Set the gain of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="gain">The new gain.</param>
        void SetFilterGain(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect, float gain);

        /// <summary>
        /// Set the type of a parametric EQ filter.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="filter">The parametric EQ filter.</param>
        /// <param name="effect">The parametric EQ effect.</param>
        /// <param name="filterType">The new filter type.</param>
        void SetFilterType(string repositoryId, AudioSettings.ParametricEQFilter filter, AudioSettings.ParametricEQEffect effect, AudioSettings.Filter.FilterType filterType);

        #endregion

        #region Capture

        /// <summary>
        /// Get the state of global capture.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetGlobalCaptureState(string repositoryId);

        /// <summary>
        /// Get the level of noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetNoiseReductionLevel(string repositoryId);

        /// <summary>
        /// Get the state of noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetNoiseReductionState(string repositoryId);

        /// <summary>
        /// Get the level of volume stabilizer.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetVolumeStabilizerLevel(string repositoryId);

        /// <summary>
        /// Get the state of volume stabilizer.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetVolumeStabilizerState(string repositoryId);

        /// <summary>
        /// Get the state of the automatic noise gate.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetAutomaticNoiseGateState(string repositoryId);

        /// <summary>
        /// Get the offset of the automatic noise gate.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetAutomaticNoiseGateOffset(string repositoryId);

        /// <summary>
        /// Get the state of noise gate.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetNoiseGateState(string repositoryId);

        /// <summary>
        /// Get the level of the noise gate threshold.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetNoiseGateThreshold(string repositoryId);

        /// <summary>
        /// Get the state of the impact noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetImpactNoiseReductionState(string repositoryId);

        /// <summary>
        /// Get the level of impact noise reduction aggressiveness.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetImpactNoiseReductionAggressiveness(string repositoryId);

        /// <summary>
        /// Get the chat mix level.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetCaptureChatMixGainLin(string repositoryId);

        /// <summary>
        /// Get the state of noise canceling.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetNoiseCancelingState(string repositoryId);

        /// <summary>
        /// Get the noise canceling mix factor.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetNoiseCancelingMixFactor(string repositoryId);

        /// <summary>
        /// Get the acoustic echo canceling state.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetAcousticEchoCancelingState(string repositoryId);

        /// <summary>
        /// Get the (source) game device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECGameDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) chat device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECChatRenderDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) media device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECMediaDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) aux device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECAuxDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) monitor device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECMonitorDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) streaming device id of acoustic echo cancel.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetAECStreamingDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) state of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionChatState(string repositoryId);

        /// <summary>
        /// Get the (source) device id of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetStreamRedirectionChatDeviceId(string repositoryId);

        /// <summary>
        /// Get the (source) gain of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetStreamRedirectionChatLinearGain(string repositoryId);

        /// <summary>
        /// Get the (source) mute of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionChatMute(string repositoryId);
        /// <summary>
        /// Get the (source) state of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionChatState2(string repositoryId);

        /// <summary>
        /// Get the (source) device id of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        string GetStreamRedirectionChatDeviceId2(string repositoryId);

        /// <summary>
        /// Get the (source) gain of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        float GetStreamRedirectionChatLinearGain2(string repositoryId);

        /// <summary>
        /// Get the (source) mute of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        bool GetStreamRedirectionChatMute2(string repositoryId);

        /// <summary>
        /// Set the state of the capture automatic noise gate.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isAutomatic">The state of the noise gate automatic.</param>
        void SetAutomaticNoiseGateState(string repositoryId, bool isAutomatic);

        /// <summary>
        /// Set the state of global capture.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetGlobalCaptureState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the state of noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetNoiseReductionState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="level">The level of noise reduction.</param>
        void SetNoiseReductionLevel(string repositoryId, float level);

        /// <summary>
        /// Set the state of volume stabilizer.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetVolumeStabilizerState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of volume stabilizer.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="level">The level of volume stabilizer.</param>
        void SetVolumeStabilizerLevel(string repositoryId, float level);

        /// <summary>
        /// Set the state of noise gate.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetNoiseGateState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of noise gate threshold.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="threshold">The level of noise gate threshold.</param>
        void SetNoiseGateThreshold(string repositoryId, float threshold);

        /// <summary>
        /// Set the offset of noise gate automatic.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="offSet">The level of noise gate auto offset.</param>
        void SetAutomaticNoiseGateOffset(string repositoryId, float offSet);

        /// <summary>
        /// Set the state of impact noise reduction.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetImpactNoiseReductionState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the level of impact noise reduction aggressiveness.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="value">The level of impact noise reduction aggressiveness.</param>
        void SetImpactNoiseReductionAggressiveness(string repositoryId, float value);

        /// <summary>
        /// Set the chat mix level.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The new linear gain value.</param>
        void SetCaptureChatMixGainLin(string repositoryId, float linearGain);

        /// <summary>
        /// Set the state of noise canceling.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetNoiseCancelingState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the noise canceling mix factor.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="mixFactor">The new factor value.</param>
        void SetNoiseCancelingMixFactor(string repositoryId, float mixFactor);

        /// <summary>
        /// Set the state of acoustic echo canceling.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of the setting.</param>
        void SetAcousticEchoCancelingState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) device id of game AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECGameDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) device id of chat AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECChatRenderDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) device id of media AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECMediaDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) device id of aux AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECAuxDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) device id of monitor AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECMonitorDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) device id of streaming AEC.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The device id.</param>
        void SetAECStreamingDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) state of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The new state of stream redirection chat.</param>
        void SetStreamRedirectionChatState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) device id of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The (source) device id of stream redirection chat.</param>
        void SetStreamRedirectionChatDeviceId(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) linear gain of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The (source) gain of stream redirection chat.</param>
        void SetStreamRedirectionChatLinearGain(string repositoryId, float linearGain);

        /// <summary>
        /// Set the (source) mute of stream redirection chat.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isMuted">The (source) mute state of stream redirection chat.</param>
        void SetStreamRedirectionChatMute(string repositoryId, bool isMuted);
        /// <summary>
        /// Set the (source) state of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isEnabled">The (source) state of stream redirection chat 2.</param>
        void SetStreamRedirectionChatState2(string repositoryId, bool isEnabled);

        /// <summary>
        /// Set the (source) device id of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="deviceId">The (source) device id of stream redirection chat 2.</param>
        void SetStreamRedirectionChatDeviceId2(string repositoryId, string deviceId);

        /// <summary>
        /// Set the (source) linear gain of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="linearGain">The (source) gain of stream redirection chat 2.</param>
        void SetStreamRedirectionChatLinearGain2(string repositoryId, float linearGain);

        /// <summary>
        /// Set the (source) mute of stream redirection chat 2.
        /// </summary>
        /// <param name="repositoryId">The id of the repository/config to use.</param>
        /// <param name="isMuted">The (source) mute state of stream redirection chat 2.</param>
        void SetStreamRedirectionChatMute2(string repositoryId, bool isMuted);

        #endregion
    }
}
