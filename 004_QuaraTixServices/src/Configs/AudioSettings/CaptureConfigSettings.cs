/*
 * Writes one capture config onto the capture settings store of a single virtual audio device.
 * Apply accepts only a BaseCaptureConfig, derives the device's repository id once, and then writes
 * each setting in turn through ICaptureSettings. Noise canceling takes precedence over noise
 * reduction and impact noise reduction. The parametric EQ is applied last, through the shared
 * common settings, with the Capture effect.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Models.Entities;
using QuaraTix.Services.Configs.AudioSettings.CommonConfigSettings;
using QuaraTix.Services.Configs.AudioSettings.Repository.Capture;
using System;

namespace QuaraTix.Services.Configs.AudioSettings
{
    public class CaptureConfigSettings : IVadConfigSettings
    {
        private readonly ICaptureSettings _captureSettings;
        private readonly ICommonConfigSettings _commonConfigSettings;

        public CaptureConfigSettings(VirtualAudioDevice vad, ICaptureSettings captureSettings, ICommonConfigSettings commonConfigSettings)
        {
            VirtualAudioDevice = vad;
            _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
            _commonConfigSettings = commonConfigSettings ?? throw new ArgumentNullException(nameof(commonConfigSettings));
        }

        public VirtualAudioDevice VirtualAudioDevice { get; }

        public void Apply(VadConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // Any VadConfig that is not a BaseCaptureConfig throws here, before any setting is
            // written, so a rejected config leaves the device's settings untouched.
            if (config is not BaseCaptureConfig captureConfig)
            {
                throw new ArgumentException($"Cannot apply config, wrong config type provided", nameof(config));
            }

            // Each write below uses this id, so every setting goes to the same device entry.
            string repositoryId = VirtualAudioDevice.ToRepositoryId();
            _captureSettings.SetGlobalEnableState(repositoryId, captureConfig.GlobalEnableState);
            _captureSettings.SetVolumeStabilizerState(repositoryId, captureConfig.VolumeStabilizerState.IsEnabled);
            _captureSettings.SetVolumeStabilizerLevel(repositoryId, captureConfig.VolumeStabilizerState.Value);
            _captureSettings.SetNoiseGateState(repositoryId, captureConfig.NoiseGateState.IsEnabled);
            // Enabling noise canceling forces noise reduction off. For example, canceling on and
            // reduction on writes false, while canceling off and reduction on writes true.
            _captureSettings.SetNoiseReductionState(repositoryId, !captureConfig.NoiseCancelingState.IsEnabled && captureConfig.NoiseReductionState.IsEnabled);
            _captureSettings.SetAutomaticNoiseGateState(repositoryId, captureConfig.AutomaticNoiseGateState.IsEnabled);
            // The same rule applies here: impact noise reduction is written as enabled only while
            // noise canceling is disabled.
            _captureSettings.SetImpactNoiseReductionState(repositoryId, !captureConfig.NoiseCancelingState.IsEnabled && captureConfig.ImpactNoiseReductionState.IsEnabled);
            _captureSettings.SetNoiseCancelingState(repositoryId, captureConfig.NoiseCancelingState.IsEnabled);
            _captureSettings.SetAcousticEchoCancelingState(repositoryId, captureConfig.AcousticEchoCancelingState);
            // This value is fixed and is not taken from the config.
            _captureSettings.SetAutomaticNoiseGateOffset(repositoryId, 3);
            // Thresholds, levels and factors are written even when their enable flag is off, so
            // each stored value always matches the config.
            _captureSettings.SetNoiseGateThreshold(repositoryId, captureConfig.NoiseGateState.Value);
            _captureSettings.SetNoiseReductionLevel(repositoryId, captureConfig.NoiseReductionState.Value);
            _captureSettings.SetImpactNoiseReductionAggressiveness(repositoryId, captureConfig.ImpactNoiseReductionState.Value);
            _captureSettings.SetNoiseCancelingMixFactor(repositoryId, captureConfig.NoiseCancelingState.Value);

            // The EQ goes through the shared common settings, and the Capture selector keeps it
            // apart from the render-side EQ of the same device.
            _commonConfigSettings.ApplyParametricEqSettings(repositoryId, ParametricEQEffect.Capture, captureConfig.ParametricEQ);
        }
    }
}
