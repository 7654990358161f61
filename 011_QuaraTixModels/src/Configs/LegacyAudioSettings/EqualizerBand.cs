/*
 * Names the ten equalizer bands as integer values zero through nine, in rising frequency order,
 * starting at ThirtyOneHz.
 */
namespace QuaraTix.Models.Configs.LegacyAudioSettings {
    /// <summary>
    /// Equalizer center frequency values
    /// </summary>
    public enum EqualizerBand {
        ThirtyOneHz = 0,
        SixtyTwoHz,
        OneHundredTwentyFiveHz,
        TwoHundredFiftyHz,
        FiveHundredHz,
        OnekHz,
        TwokHz,
        FourkHz,
        EightkHz,
        SixteenkHz,
    }
}
