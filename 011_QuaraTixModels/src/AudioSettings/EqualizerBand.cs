/*
 * Names the ten equalizer bands, numbered 0 to 9 from lowest to highest frequency.
 */
namespace QuaraTix.Models.AudioSettings
{
    public enum EqualizerBand
    {
        ThirtyOneHz,
        SixtyTwoHz,
        OneHundredTwentyFiveHz,
        TwoHundredFiftyHz,
        FiveHundredHz,
        OnekHz,
        TwokHz,
        FourkHz,
        EightkHz,
        SixteenkHz
    }
}
