/*
 * Converts a version 1 chat capture config into the version 2 model by building a new V2 object
 * from the V1 settings.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.Types.V2;
using V1 = QuaraTix.Models.Configs.Types.V1;

namespace QuaraTix.Services.ConfigUpgrade.ChatCapture
{
    public static class V1Extensions
    {
        public static ChatCaptureConfig Upgrade(this V1.ChatCaptureConfig config)
        {
            // A null source throws ArgumentNullException instead of producing an empty config.
            if (config == null)
            {
                throw new System.ArgumentNullException(nameof(config));
            }

            // The equalizer and each feature state are rebuilt through V2 constructors that take
            // the V1 value, while GlobalEnableState is copied directly.
            return new ChatCaptureConfig
            {
                AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
                Equalizer = new Equalizer(config.Equalizer),
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
                VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
            };
        }
    }
}
