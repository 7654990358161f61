/*
 * Writes one game APO config onto the render settings store of a single virtual audio device.
 * Apply accepts only a BaseGameApoConfig and derives the device's repository id once. It then
 * writes the global state and the effect states and gains through IRenderSettings, followed by the
 * virtual surround properties, and finally the parametric EQ through the shared common settings
 * with the Render effect. Each effect is written as its enable flag and then its gain or level.
 * Virtual surround is written as two switches plus a position and a gain for each of eight
 * channels.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Services.Configs.AudioSettings.CommonConfigSettings;
using QuaraTix.Services.Configs.AudioSettings.Repository.Render;
using System;
using Config = QuaraTix.Models.Entities.Config;

namespace QuaraTix.Services.Configs.AudioSettings
{
    public class RenderConfigSettings : IVadConfigSettings
    {
        private readonly IRenderSettings _renderSettings;
        private readonly ICommonConfigSettings _commonConfigSettings;

        public VirtualAudioDevice VirtualAudioDevice { get; }

        public RenderConfigSettings(
            VirtualAudioDevice vad, 
            IRenderSettings renderSettings,
            ICommonConfigSettings commonConfigSettings)
        {
            VirtualAudioDevice = vad;
            _renderSettings = renderSettings ?? throw new ArgumentNullException(nameof(renderSettings));
            _commonConfigSettings = commonConfigSettings ?? throw new ArgumentNullException(nameof(commonConfigSettings));
        }

        public void Apply(VadConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // A config of any other type throws here, before any setting is written, so the render
            // settings are never changed by a wrong config type.
            if (config is not BaseGameApoConfig gameApoConfig)
            {
                throw new ArgumentException($"Cannot apply config, wrong config type provided", nameof(config));
            }

            // Every write below, including those in the surround helpers, targets the entry
            // addressed by this id.
            string repositoryId = VirtualAudioDevice.ToRepositoryId();
            _renderSettings.SetGlobalEnableState(repositoryId, gameApoConfig.GlobalEnableState);
            _renderSettings.SetBassBoostState(repositoryId, gameApoConfig.BassBoostState.IsEnabled);
            // Gains and levels are written whether or not their effect is enabled, so the store
            // always holds the config's values.
            _renderSettings.SetBassBoostGain(repositoryId, gameApoConfig.BassBoostState.Value);
            _renderSettings.SetReverbGainDB(repositoryId, gameApoConfig.ReverbGainDB);
            _renderSettings.SetTrebleBoostState(repositoryId, gameApoConfig.TrebleBoostState.IsEnabled);
            _renderSettings.SetTrebleBoostGain(repositoryId, gameApoConfig.TrebleBoostState.Value);
            _renderSettings.SetVoiceClarityState(repositoryId, gameApoConfig.VoiceClarityState.IsEnabled);
            _renderSettings.SetVoiceClarityGain(repositoryId, gameApoConfig.VoiceClarityState.Value);
            // Smart volume is the only effect here that carries two values, a volume level and a
            // loudness, alongside its enable flag.
            _renderSettings.SetSmartVolumeState(repositoryId, gameApoConfig.SmartVolume.IsEnabled);
            _renderSettings.SetSmartVolumeLevel(repositoryId, gameApoConfig.SmartVolume.VolumeLevel);
            _renderSettings.SetSmartVolumeLoudness(repositoryId, gameApoConfig.SmartVolume.Loudness);
            _renderSettings.SetGeneralGain(repositoryId, gameApoConfig.GeneralGain);
            _renderSettings.SetFormFactor(repositoryId, gameApoConfig.FormFactor);
            // Virtual surround runs after the general settings and before the EQ, so the EQ is
            // still the last write.
            SetVirtualSurroundProperties(repositoryId, gameApoConfig);

            // The Render selector keeps this EQ apart from the capture EQ that is stored under the
            // same repository id.
            _commonConfigSettings.ApplyParametricEqSettings(repositoryId, ParametricEQEffect.Render, gameApoConfig.ParametricEQ);
        }

        /// <summary>
        /// Sets both surround switches and then writes the eight channels in a fixed order: front,
        /// center, subwoofer, rear and side.
        /// </summary>
        private void SetVirtualSurroundProperties(string repositoryId, BaseGameApoConfig config)
        {
           _renderSettings.SetVirtualSurroundState(repositoryId, config.VirtualSurroundState);
           // The advanced surround state is driven by the same config value as the plain state, so
           // the two are always switched together.
           _renderSettings.SetAdvancedVirtualSurroundState(repositoryId, config.VirtualSurroundState);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.FrontLeft, config.VirtualSurroundChannels.FrontLeft);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.FrontRight, config.VirtualSurroundChannels.FrontRight);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.Center, config.VirtualSurroundChannels.Center);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.SubWoofer, config.VirtualSurroundChannels.SubWoofer);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.RearLeft, config.VirtualSurroundChannels.RearLeft);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.RearRight, config.VirtualSurroundChannels.RearRight);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.SideLeft, config.VirtualSurroundChannels.SideLeft);
           SetVirtualSurroundChannelProperties(repositoryId, Channel.SideRight, config.VirtualSurroundChannels.SideRight);
        }

        /// <summary>
        /// Writes a single channel as its position and then its gain, keyed by the Channel value,
        /// so the same pair of setters serves all eight channels.
        /// </summary>
        private void SetVirtualSurroundChannelProperties(string repositoryId, Channel channelType, SurroundChannel channelData)
        {
            _renderSettings.SetSurroundChannelPosition(repositoryId, channelType, channelData.Position);
            _renderSettings.SetSurroundChannelGain(repositoryId, channelType, channelData.Gain);
        }
    }
}
