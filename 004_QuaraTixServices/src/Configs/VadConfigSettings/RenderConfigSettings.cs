/*
 * Pushes a game APO configuration onto the render side of one virtual audio device. Apply checks
 * that the config is a BaseGameApoConfig and turns the device into a repository id. It then writes
 * the render effects one by one through IRenderSettings, followed by the virtual surround state
 * and per-channel values. Last comes the parametric EQ, applied through the common settings with
 * the Render effect. Every write in one Apply call uses the same repository id.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Services.AudioSettings.Render;
using QuaraTix.Services.Configs.VadConfigSettings.CommonConfigSettings;

namespace QuaraTix.Services.Configs.VadConfigSettings
{
    /// <summary>
    /// Represents a set of configuration settings specific to a VAD render side.
    /// </summary>
    public class RenderConfigSettings : IVadConfigSettings
    {
        /// <summary>
        /// Writes each single render setting, while the common settings service handles the
        /// parametric EQ part.
        /// </summary>
        private readonly IRenderSettings _renderSettings;
        private readonly ICommonConfigSettings _commonConfigSettings;

        /// <inheritdoc />
        public VirtualAudioDevice VirtualAudioDevice { get; }

        /// <summary>
        /// The device is kept as given and is converted into a repository id on each Apply call.
        /// </summary>
        public RenderConfigSettings(VirtualAudioDevice vad, IRenderSettings renderSettings, ICommonConfigSettings commonConfigSettings)
        {
            this.VirtualAudioDevice = vad;
            _renderSettings = renderSettings ?? throw new ArgumentNullException(nameof(renderSettings));
            _commonConfigSettings = commonConfigSettings ?? throw new ArgumentNullException(nameof(commonConfigSettings));
        }

        /// <inheritdoc/>
        public void Apply(VadConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // Any other VadConfig subtype is rejected with ArgumentException before anything is
            // written, so a wrong type never leaves partial settings.
            if (config is not BaseGameApoConfig baseGameApoConfig)
            {
                throw new ArgumentException("Cannot apply config, wrong config type provided", nameof(config));
            }

            var repositoryId = this.VirtualAudioDevice.ToRepositoryId();

            // Apply render settings
            _renderSettings.SetGlobalEnableState(repositoryId, baseGameApoConfig.GlobalEnableState);
            // Paired settings come from one config object: IsEnabled becomes the state and Value
            // becomes the gain. For example, BassBoostState with IsEnabled true and Value 6 writes
            // state true and gain 6.
            _renderSettings.SetBassBoostState(repositoryId, baseGameApoConfig.BassBoostState.IsEnabled);
            _renderSettings.SetBassBoostGain(repositoryId, baseGameApoConfig.BassBoostState.Value);
            _renderSettings.SetReverbGainDB(repositoryId, baseGameApoConfig.ReverbGainDB);
            _renderSettings.SetTrebleBoostState(repositoryId, baseGameApoConfig.TrebleBoostState.IsEnabled);
            _renderSettings.SetTrebleBoostGain(repositoryId, baseGameApoConfig.TrebleBoostState.Value);
            _renderSettings.SetVoiceClarityState(repositoryId, baseGameApoConfig.VoiceClarityState.IsEnabled);
            _renderSettings.SetVoiceClarityGain(repositoryId, baseGameApoConfig.VoiceClarityState.Value);
            _renderSettings.SetSmartVolumeState(repositoryId, baseGameApoConfig.SmartVolume.IsEnabled);
            _renderSettings.SetSmartVolumeLevel(repositoryId, baseGameApoConfig.SmartVolume.VolumeLevel);
            // Loudness is passed as a type, and RenderSettings converts it to the stored level. An
            // unknown type throws there, after the earlier settings in this method have already
            // been written.
            _renderSettings.SetSmartVolumeLoudness(repositoryId, baseGameApoConfig.SmartVolume.Loudness);
            _renderSettings.SetGeneralGain(repositoryId, baseGameApoConfig.GeneralGain);
            _renderSettings.SetFormFactor(repositoryId, baseGameApoConfig.FormFactor);

            // Apply surround settings on render side
            this.SetVirtualSurroundProperties(repositoryId, baseGameApoConfig);

            // Apply common config settings
            _commonConfigSettings.ApplyParametricEqSettings(repositoryId, ParametricEQEffect.Render, baseGameApoConfig.ParametricEQ);
        }

        private void SetVirtualSurroundProperties(string repositoryId, BaseGameApoConfig config)
        {
            _renderSettings.SetVirtualSurroundState(repositoryId, config.VirtualSurroundState);
            // The standard and advanced surround flags both take config.VirtualSurroundState, so
            // this path always writes them with the same value.
            _renderSettings.SetAdvancedVirtualSurroundState(repositoryId, config.VirtualSurroundState);

            // Front Left
            SetVirtualSurroundChannelProperties(repositoryId, Channel.FrontLeft, config.VirtualSurroundChannels.FrontLeft);

            // Front Right
            SetVirtualSurroundChannelProperties(repositoryId, Channel.FrontRight, config.VirtualSurroundChannels.FrontRight);

            // Center
            SetVirtualSurroundChannelProperties(repositoryId, Channel.Center, config.VirtualSurroundChannels.Center);

            // Subwoofer
            SetVirtualSurroundChannelProperties(repositoryId, Channel.SubWoofer, config.VirtualSurroundChannels.SubWoofer);

            // Rear Left
            SetVirtualSurroundChannelProperties(repositoryId, Channel.RearLeft, config.VirtualSurroundChannels.RearLeft);

            // Rear Right
            SetVirtualSurroundChannelProperties(repositoryId, Channel.RearRight, config.VirtualSurroundChannels.RearRight);

            // Side Left
            SetVirtualSurroundChannelProperties(repositoryId, Channel.SideLeft, config.VirtualSurroundChannels.SideLeft);

            // Side Right
            SetVirtualSurroundChannelProperties(repositoryId, Channel.SideRight, config.VirtualSurroundChannels.SideRight);
        }

        /// <summary>
        /// Position is written before gain for each channel, each as its own setting through
        /// RenderSettings.
        /// </summary>
        private void SetVirtualSurroundChannelProperties(string repositoryId, Channel channelType, SurroundChannel channelData)
        {
            _renderSettings.SetSurroundChannelPosition(repositoryId, channelType, channelData.Position);
            _renderSettings.SetSurroundChannelGain(repositoryId, channelType, channelData.Gain);
        }
    }
}
