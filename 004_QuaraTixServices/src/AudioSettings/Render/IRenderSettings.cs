using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.SmartVolume;

namespace QuaraTix.Services.AudioSettings.Render
{
    /// <summary>
    /// Interface for applying the VAD render audio effects.
    /// </summary>
    public interface IRenderSettings
    {
        /// <summary>
        /// Enable audio effects state to ON or OFF for the current render config.
        /// </summary>
        void SetGlobalEnableState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Enable or disable Boost Bass effect for the current render config.
        /// </summary>
        void SetBassBoostState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Apply the bass boost gain parameter from the range [-15, 15].
        /// </summary>
        /// <param name="gain"> The range [-15, 15] corresponds to relative values of [0,
        ///     2]. </param>
        void SetBassBoostGain(string repositoryId, float gain);

        /// <summary>
        /// Sets the reverb gain.
        /// </summary>
        /// <param name="gain">The gain. Range is [-96, 0] dB. Default Value is -96 dB.</param>
        void SetReverbGainDB(string repositoryId, float gain);

        /// <summary>
        /// Applies the treble boost state.
        /// </summary>
        void SetTrebleBoostState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Sets the treble boost gain.
        /// </summary>
        /// <param name="gain">The gain. Range is [-15, 15].</param>
        void SetTrebleBoostGain(string repositoryId, float gain);

        /// <summary>
        /// Apply voice clarity state.
        /// </summary>
        /// <param name="repositoryId">The repository to enable/disable voice clarity for.</param>
        void SetVoiceClarityState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Apply voice clarity gain.
        /// </summary>
        /// <param name="repositoryId">The repository to change.</param>
        /// <param name="gain">The gain. Range is [-15, 15].</param>
        void SetVoiceClarityGain(string repositoryId, float gain);

        /// <summary>
        /// Applies the smart volume state.
        /// </summary>
        /// <param name="repositoryId">The repository to enable/disable smart volume for.</param>
        void SetSmartVolumeState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Applies the smart volume level.
        /// </summary>
        /// <param name="repositoryId">The repository to change.</param>
        /// <param name="level">The level. From 0% to 100%.</param>
        void SetSmartVolumeLevel(string repositoryId, float level);

        /// <summary>
        /// Sets the smart volume loudness type.
        /// </summary>
        /// <param name="repositoryId">The repository id.</param>
        /// <param name="loudnessType">Type of the loudness.</param>
        void SetSmartVolumeLoudness(
            string repositoryId,
            LoudnessType loudnessType);

        /// <summary>
        /// Sets the general gain.
        /// </summary>
        /// <param name="gain">The gain. Range is [-15, 15].</param>
        void SetGeneralGain(string repositoryId, float gain);

        /// <summary>
        /// Applies the virtual surround state.
        /// </summary>
        void SetVirtualSurroundState(string repositoryId, bool isEnabled);

        /// <summary>
        /// Applies the surround channel position.
        /// </summary>
        /// <param name="channel">The channel (from FL to STLC) which you want to apply the new
        ///     position setting.</param>
        /// <param name="position">The position expected for the channel in degree. Range is [-30,
        ///     30].</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// channel - Cannot apply channel position.
        /// or
        /// position - Cannot apply FL/FR/RL/RR position to  + channel.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Cannot apply channel position.</exception>
        /// <exception cref="System.ArgumentException">Cannot apply FL/FR/RL/RR position to  + channel.</exception>
        void SetSurroundChannelPosition(
            string repositoryId,
            Channel channel,
            float position);

        /// <summary>
        /// Applies the surround channel gain.
        /// </summary>
        /// <param name="channel">The channel (from FL to STLC) which you want to apply the new gain
        ///     setting.</param>
        /// <param name="gain">The position expected for the channel. Range is [0, 10] for FL/FR
        ///     and [-1, 12] for all other channels.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// channel - Cannot apply gain for the + channel +  position.
        /// or
        /// gain - Cannot apply gain for FL/FR channels position.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Cannot apply gain for the + channel +  position.</exception>
        /// <exception cref="System.ArgumentException">Cannot apply gain for FL/FR channels position.</exception>
        void SetSurroundChannelGain(
            string repositoryId,
            Channel channel,
            float gain);

        /// <summary>
        /// Applies the advanced virtual surround state.
        /// </summary>
        /// <param name="repositoryId">The repository id.</param>
        /// <param name="isEnabled">true if enabled else false.</param>
        void SetAdvancedVirtualSurroundState(
            string repositoryId,
            bool isEnabled);

        /// <summary>
        /// Sets the channels position and gain according to the specified form factor.
        /// </summary>
        /// <param name="repositoryId">The repository id.</param>
        /// <param name="formFactor">The form factor.</param>
        void SetFormFactor(
            string repositoryId,
            FormFactor formFactor);
    }
}
