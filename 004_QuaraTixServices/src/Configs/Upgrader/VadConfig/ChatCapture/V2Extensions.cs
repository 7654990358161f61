/*
 * Converts a version-2 chat-capture model into the version-3 model as the second step of the
 * upgrade chain. States are rebuilt as new StateWithFloatValue objects, and the equalizer is
 * rebuilt as a new legacy Equalizer. The global enable flag is copied directly.
 */
using V2 = QuaraTix.Models.Configs.Types.V2;
using V3 = QuaraTix.Models.Configs.Types.V3;
using LegacyModels = QuaraTix.Models.Configs.LegacyAudioSettings;
using SupportedModels = QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture
{
    public static class V2Extensions
    {
        public static V3.ChatCaptureConfig Upgrade(this V2.ChatCaptureConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // NoiseCancelingState is the one setting this step adds beyond what the version-1 step
            // carries over. It is rebuilt the same way as the other states.
            return new V3.ChatCaptureConfig
            {
                AutomaticNoiseGateState = new SupportedModels.StateWithFloatValue(config.AutomaticNoiseGateState),
                Equalizer = new LegacyModels.Equalizer(config.Equalizer),
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new SupportedModels.StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new SupportedModels.StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new SupportedModels.StateWithFloatValue(config.NoiseReductionState),
                VolumeStabilizerState = new SupportedModels.StateWithFloatValue(config.VolumeStabilizerState),
                NoiseCancelingState = new SupportedModels.StateWithFloatValue(config.NoiseCancelingState)
            };
        }
    }
}
