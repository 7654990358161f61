/*
 * Converts a version 1 chat-render data model into its version 2 form, the step
 * ChatRenderConfigUpgrader applies when upgrading a stored version 1 config.
 */
using System;
using A = QuaraTix.Models.Configs.Types.V1.ChatRenderConfig;
using B = QuaraTix.Models.Configs.Types.V2.ChatRenderConfig;

namespace QuaraTix.Services.ConfigUpgrade.ChatRender
{
    public static class V1Extensions
    {
        public static B Upgrade(this A config)
        {
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // GlobalEnableState is copied as is. Each feature state is wrapped in a
            // StateWithFloatValue built from its V1 value, and the equalizer is rebuilt through
            // the Equalizer constructor.
            return new B
            {
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new Models.AudioSettings.StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new Models.AudioSettings.StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new Models.AudioSettings.StateWithFloatValue(config.NoiseReductionState),
                AutomaticNoiseGateState = new Models.AudioSettings.StateWithFloatValue(config.AutomaticNoiseGateState),
                Equalizer = new Models.AudioSettings.Equalizer(config.Equalizer),
                VolumeStabilizerState = new Models.AudioSettings.StateWithFloatValue(config.VolumeStabilizerState)
            };
        }
    }
}
