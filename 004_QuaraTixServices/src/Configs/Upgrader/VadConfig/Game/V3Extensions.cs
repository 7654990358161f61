/*
 * Converts a version 3 Game config into a version 4 one, the last data step before the Game
 * upgrader stamps version 5. It carries the same fields as the version 2 step and adds virtual
 * surround channels, built as a new SurroundChannels from the old value. Other settings objects
 * are likewise rebuilt and plain values copied. A null input throws ArgumentNullException.
 */
using System;
using QuaraTix.Models.AudioSettings;
using V3 = QuaraTix.Models.Configs.Types.V3;
using V4 = QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.Game;

public static class V3Extensions
{
    public static V4.GameConfig Upgrade(this V3.GameConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        return new V4.GameConfig()
        {
            BassBoostState = new Models.AudioSettings.StateWithFloatValue(config.BassBoostState),
            GeneralGain = config.GeneralGain,
            GlobalEnableState = config.GlobalEnableState,
            ParametricEQ = new Models.AudioSettings.ParametricEQ(config.ParametricEQ),
            SmartVolume = new Models.AudioSettings.SmartVolume(config.SmartVolume),
            TrebleBoostState = new Models.AudioSettings.StateWithFloatValue(config.TrebleBoostState),
            VirtualSurroundState = config.VirtualSurroundState,
            VirtualSurroundChannels = new Models.AudioSettings.SurroundChannels(config.VirtualSurroundChannels),
            ReverbGainDB = config.ReverbGainDB,
            VoiceClarityState = new Models.AudioSettings.StateWithFloatValue(config.VoiceClarityState),
        };
    }
}
