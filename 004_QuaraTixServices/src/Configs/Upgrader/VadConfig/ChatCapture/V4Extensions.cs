/*
 * Converts a version-4 chat-capture model into the version-5 model as the step before the upgrader
 * writes version 6. Most states are rebuilt as new StateWithFloatValue objects. The echo-canceling
 * state, the global flag and ParametricEQ are assigned across directly.
 */
using QuaraTix.Models.AudioSettings;
using V4 = QuaraTix.Models.Configs.Types.V4;
using V5 = QuaraTix.Models.Configs.Types.V5;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture
{
    public static class V4Extensions
    {
        public static V5.ChatCaptureConfig Upgrade(this V4.ChatCaptureConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // Noise canceling is rebuilt from true and the stored Value, so the stored flag is not
            // carried over. For example, a stored value of 0.5 comes out as true with 0.5.
            return new V5.ChatCaptureConfig
            {
                AcousticEchoCancelingState = config.AcousticEchoCancelingState,
                AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
                VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
                NoiseCancelingState = new StateWithFloatValue(true, config.NoiseCancelingState.Value),
                ParametricEQ = config.ParametricEQ
            };
        }
    }
}
