/*
 * Converts a version 2 game config into the version 3 model; GameConfigUpgrader applies it as the
 * last step for both v1 and v2 configs.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.Types.V3;
using V2 = QuaraTix.Models.Configs.Types.V2;

namespace QuaraTix.Services.ConfigUpgrade.Game
{
    public static class V2Extensions
    {
        public static GameConfig Upgrade(this V2.GameConfig config)
        {
            // A null source throws ArgumentNullException before any mapping is done.
            if (config == null)
            {
                throw new System.ArgumentNullException(nameof(config));
            }

            // This is the same mapping as the V1-to-V2 step, plus ReverbGainDB, which is copied
            // directly.
            return new GameConfig
            {
                BassBoostState = new StateWithFloatValue(config.BassBoostState),
                GeneralGain = config.GeneralGain,
                GlobalEnableState = config.GlobalEnableState,
                ParametricEQ = new ParametricEQ(config.ParametricEQ),
                SmartVolume = new SmartVolume(config.SmartVolume),
                TrebleBoostState = new StateWithFloatValue(config.TrebleBoostState),
                VirtualSurroundState = config.VirtualSurroundState,
                ReverbGainDB = config.ReverbGainDB,
                VoiceClarityState = new StateWithFloatValue(config.VoiceClarityState),
            };
        }
    }
}
