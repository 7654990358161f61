/*
 * Converts a version 2 Game config into a version 3 one, the second link in the chain run by the
 * Game upgrader. Compared with the previous step it also carries the reverb gain across. Settings
 * objects are rebuilt as new instances from the old ones, and plain values are copied. A null
 * input throws.
 */
using System;
using V2 = QuaraTix.Models.Configs.Types.V2;
using V3 = QuaraTix.Models.Configs.Types.V3;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Game;

public static class V2Extensions
{
    public static V3.GameConfig Upgrade(this V2.GameConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        return new V3.GameConfig()
        {
            BassBoostState = new Models.AudioSettings.StateWithFloatValue(config.BassBoostState),
            GeneralGain = config.GeneralGain,
            GlobalEnableState = config.GlobalEnableState,
            ParametricEQ = new Models.AudioSettings.ParametricEQ(config.ParametricEQ),
            SmartVolume = new Models.AudioSettings.SmartVolume(config.SmartVolume),
            TrebleBoostState = new Models.AudioSettings.StateWithFloatValue(config.TrebleBoostState),
            VirtualSurroundState = config.VirtualSurroundState,
            ReverbGainDB = config.ReverbGainDB,
            VoiceClarityState = new Models.AudioSettings.StateWithFloatValue(config.VoiceClarityState),
        };
    }
}
