/*
 * Holds capture-side audio settings on top of the VadConfig global enable flag, and each property
 * starts with a default that a freshly created or partly deserialized instance keeps. Every
 * property has an explicit JsonProperty key, so renaming a C# property leaves the stored JSON keys
 * unchanged. The inherited ToString serializes an instance using these keys.
 */
using QuaraTix.Models.AudioSettings;
using Newtonsoft.Json;

namespace QuaraTix.Models.Configs.Types.V5;

public record BaseCaptureConfig : VadConfig
{
    [JsonProperty("noiseReductionState")]
    public StateWithFloatValue NoiseReductionState { get; set; } = new(false, 0);

    [JsonProperty("volumeStabilizerState")]
    public StateWithFloatValue VolumeStabilizerState { get; set; } = new(false, 0);

    [JsonProperty("noiseGateState")]
    public StateWithFloatValue NoiseGateState { get; set; } = new(false, -60);

    [JsonProperty("automaticNoiseGateState")]
    public StateWithFloatValue AutomaticNoiseGateState { get; set; } = new(false, 3);

    /// <summary>
    /// Ten PeakingEQ bands share the same second and fourth arguments; the first five are on, with
    /// third arguments 35 to 18000, and the last five are off, with third arguments 1000 to 16000.
    /// </summary>
    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ { get; set; } = new(
        true,
        new(true, 0.7071f, 35, 0, Filter.FilterType.PeakingEQ),
        new(true, 0.7071f, 120, 0, Filter.FilterType.PeakingEQ),
        new(true, 0.7071f, 1000, 0, Filter.FilterType.PeakingEQ),
        new(true, 0.7071f, 6000, 0, Filter.FilterType.PeakingEQ),
        new(true, 0.7071f, 18000, 0, Filter.FilterType.PeakingEQ),
        new(false, 0.7071f, 1000, 0, Filter.FilterType.PeakingEQ),
        new(false, 0.7071f, 2000, 0, Filter.FilterType.PeakingEQ),
        new(false, 0.7071f, 4000, 0, Filter.FilterType.PeakingEQ),
        new(false, 0.7071f, 8000, 0, Filter.FilterType.PeakingEQ),
        new(false, 0.7071f, 16000, 0, Filter.FilterType.PeakingEQ));

    [JsonProperty("impactNoiseReductionState")]
    public StateWithFloatValue ImpactNoiseReductionState { get; set; } = new(false, 0);

    [JsonProperty("noiseCancelingState")]
    public StateWithFloatValue NoiseCancelingState { get; set; } = new(true, 0.9f);

    /// <summary>
    /// Has no initializer, so it defaults to false.
    /// </summary>
    [JsonProperty("acousticEchoCancelingState")]
    public bool AcousticEchoCancelingState { get; set; }
}
