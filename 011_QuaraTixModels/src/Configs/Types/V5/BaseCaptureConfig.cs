using QuaraTix.Models.AudioSettings;
using Newtonsoft.Json;

namespace QuaraTix.Models.Configs.Types.V5;

/// <summary>
/// By default only noise cancelling and the EQ are on; gates, stabilizer, impact reduction and echo
/// cancelling are off.
/// </summary>
public record BaseCaptureConfig : VadConfig
{
    [JsonProperty("noiseReductionState")]
    public StateWithFloatValue NoiseReductionState { get; set; } = new(State: false, Value: 0);

    [JsonProperty("volumeStabilizerState")]
    public StateWithFloatValue VolumeStabilizerState { get; set; } = new(State: false, Value: 0);

    [JsonProperty("noiseGateState")]
    public StateWithFloatValue NoiseGateState { get; set; } = new(State: false, Value: -60);

    [JsonProperty("automaticNoiseGateState")]
    public StateWithFloatValue AutomaticNoiseGateState { get; set; } = new(State: false, Value: 3);

    /// <summary>
    /// Q 0.7071 is 1/√2, the Butterworth value. Bands 1–5 start on at 35, 120, 1000, 6000 and
    /// 18000; bands 6–10 start off. Every gain is 0, so the default curve is flat.
    /// </summary>
    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ { get; set; } = new(
        State: true,
        Band1: new(State: true, Q: 0.7071f, Frequency: 35, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band2: new(State: true, Q: 0.7071f, Frequency: 120, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band3: new(State: true, Q: 0.7071f, Frequency: 1000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band4: new(State: true, Q: 0.7071f, Frequency: 6000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band5: new(State: true, Q: 0.7071f, Frequency: 18000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band6: new(State: false, Q: 0.7071f, Frequency: 1000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band7: new(State: false, Q: 0.7071f, Frequency: 2000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band8: new(State: false, Q: 0.7071f, Frequency: 4000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band9: new(State: false, Q: 0.7071f, Frequency: 8000, Gain: 0, Type: Filter.FilterType.PeakingEQ),
        Band10: new(State: false, Q: 0.7071f, Frequency: 16000, Gain: 0, Type: Filter.FilterType.PeakingEQ));

    [JsonProperty("impactNoiseReductionState")]
    public StateWithFloatValue ImpactNoiseReductionState { get; set; } = new(State: false, Value: 0);

    [JsonProperty("noiseCancelingState")]
    public StateWithFloatValue NoiseCancelingState { get; set; } = new(State: true, Value: 0.9f);

    /// <summary>
    /// Plain bool, unlike the other states, with no value; false unless set.
    /// </summary>
    [JsonProperty("acousticEchoCancelingState")]
    public bool AcousticEchoCancelingState { get; set; }
}
