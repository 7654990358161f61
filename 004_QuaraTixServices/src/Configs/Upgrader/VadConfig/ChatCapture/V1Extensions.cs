/*
 * Converts a version-1 chat-capture model into the version-2 model. It is the first step of the
 * chain that ChatCaptureConfigUpgrader drives. Each processing state is rebuilt as a new
 * StateWithFloatValue and the equalizer as a new legacy Equalizer. The global enable flag is
 * copied as it is.
 */
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;
using LegacyModels = QuaraTix.Models.Configs.LegacyAudioSettings;
using SupportedModels = QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture
{
    public static class V1Extensions
    {
        public static V2.ChatCaptureConfig Upgrade(this V1.ChatCaptureConfig config)
        {
            // When the upgrader's data is null, the chain fails here with ArgumentNullException.
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            return new V2.ChatCaptureConfig
            {
                AutomaticNoiseGateState = new SupportedModels.StateWithFloatValue(config.AutomaticNoiseGateState),
                Equalizer = new LegacyModels.Equalizer(config.Equalizer),
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new SupportedModels.StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new SupportedModels.StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new SupportedModels.StateWithFloatValue(config.NoiseReductionState),
                VolumeStabilizerState = new SupportedModels.StateWithFloatValue(config.VolumeStabilizerState)
            };
        }
    }
}
