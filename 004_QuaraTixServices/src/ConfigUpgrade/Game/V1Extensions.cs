/*
 * Converts a version 1 game config into the version 2 model, rebuilding nested settings through V2
 * constructors and copying plain values.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.Types.V2;
using V1 = QuaraTix.Models.Configs.Types.V1;

namespace QuaraTix.Services.ConfigUpgrade.Game
{
    public static class V1Extensions
    {
        public static GameConfig Upgrade(this V1.GameConfig config)
        {
            // A null source throws ArgumentNullException before any mapping is done.
            if (config == null)
            {
                throw new System.ArgumentNullException(nameof(config));
            }

            // GeneralGain, GlobalEnableState and VirtualSurroundState are copied as they are. The
            // boost, clarity, equalizer and smart volume settings are wrapped in new V2 objects
            // built from the V1 values.
            return new GameConfig
            {
                BassBoostState = new StateWithFloatValue(config.BassBoostState),
                GeneralGain = config.GeneralGain,
                GlobalEnableState = config.GlobalEnableState,
                ParametricEQ = new ParametricEQ(config.ParametricEQ),
                SmartVolume = new SmartVolume(config.SmartVolume),
                TrebleBoostState = new StateWithFloatValue(config.TrebleBoostState),
                VirtualSurroundState = config.VirtualSurroundState,
                VoiceClarityState = new StateWithFloatValue(config.VoiceClarityState),
            };
        }
    }
}
