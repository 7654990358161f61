/*
 * Converts a version 1 Game config into a version 2 one. Plain values such as gain, global enable
 * and surround state are copied as they are. The boost, clarity, equalizer and smart-volume
 * settings are rebuilt as new instances from the old values. A null input throws
 * ArgumentNullException.
 */
using System;
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Game;

public static class V1Extensions
{
    public static V2.GameConfig Upgrade(this V1.GameConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        return new V2.GameConfig()
        {
            BassBoostState = new Models.AudioSettings.StateWithFloatValue(config.BassBoostState),
            GeneralGain = config.GeneralGain,
            GlobalEnableState = config.GlobalEnableState,
            ParametricEQ = new Models.AudioSettings.ParametricEQ(config.ParametricEQ),
            SmartVolume = new Models.AudioSettings.SmartVolume(config.SmartVolume),
            TrebleBoostState = new Models.AudioSettings.StateWithFloatValue(config.TrebleBoostState),
            VirtualSurroundState = config.VirtualSurroundState,
            VoiceClarityState = new Models.AudioSettings.StateWithFloatValue(config.VoiceClarityState),
        };
    }
}
