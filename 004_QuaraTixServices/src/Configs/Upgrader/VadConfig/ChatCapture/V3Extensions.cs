using QuaraTix.Models.AudioSettings;
using V3 = QuaraTix.Models.Configs.Types.V3;
using V4 = QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture
{
    /// <summary>
    /// Upgrades version 3 to version 4, replacing the ten-band graphic equalizer with a ten-filter
    /// parametric equalizer.
    /// </summary>
    public static class V3Extensions
    {
        public static V4.ChatCaptureConfig Upgrade(this V3.ChatCaptureConfig config)
        {
            // Equalizer is dereferenced below without a check, so it must be non-null.
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // Each band's gain is carried onto a filter at the same centre frequency, with Q
            // 0.7071 and the filter turned on. The 31 Hz band becomes a low shelf, the 16 kHz band
            // a high shelf, and the rest become peaking filters. The equalizer's enabled flag moves
            // to the parametric EQ as a whole.
            return new V4.ChatCaptureConfig
            {
                AcousticEchoCancelingState = config.AcousticEchoCancelingState,
                AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
                GlobalEnableState = config.GlobalEnableState,
                ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
                NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
                NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
                VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
                NoiseCancelingState = new StateWithFloatValue(config.NoiseCancelingState),
                ParametricEQ = new ParametricEQ(
                    config.Equalizer.IsEnabled,
                    new Filter(true, 0.7071f, 31, config.Equalizer.ThirtyOneHz, Filter.FilterType.LowShelving),
                    new Filter(true, 0.7071f, 62, config.Equalizer.SixtyTwoHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 125, config.Equalizer.OneHundredTwentyFiveHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 250, config.Equalizer.TwoHundredFiftyHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 500, config.Equalizer.FiveHundredHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 1000, config.Equalizer.OnekHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 2000, config.Equalizer.TwokHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 4000, config.Equalizer.FourkHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 8000, config.Equalizer.EightkHz, Filter.FilterType.PeakingEQ),
                    new Filter(true, 0.7071f, 16000, config.Equalizer.SixteenkHz, Filter.FilterType.HighShelving))
            };
        }
    }
}
