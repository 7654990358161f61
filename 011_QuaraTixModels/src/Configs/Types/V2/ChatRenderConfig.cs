/*
 * Holds seven audio-processing settings as a VadConfig-derived record: the six of the V1
 * ChatCaptureConfig, with the same keys and defaults, plus a noise-canceling state.
 * Newtonsoft.Json serializes each under a fixed key. The public constructor sets defaults that
 * deserialization overwrites key by key. For example, V1-shaped JSON without "noiseCancelingState"
 * yields a record whose noise-canceling state stays at (false, 0.9). Printing, hashing, equality
 * and copying list the members in the same order, so a new member must be added to each of them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.LegacyAudioSettings;

namespace QuaraTix.Models.Configs.Types.V2;

public record ChatRenderConfig : VadConfig
{
    /// <summary>
    /// These fields are what the copy constructor transfers; the properties only forward to them.
    /// </summary>
    private StateWithFloatValue noiseReductionState;
    private StateWithFloatValue volumeStabilizerState;
    private StateWithFloatValue noiseGateState;
    private StateWithFloatValue automaticNoiseGateState;
    private Equalizer equalizer;

    private StateWithFloatValue impactNoiseReductionState;

    /// <summary>
    /// Added after the six members this record shares with ChatCaptureConfig, and it is the last
    /// member in every list below, so its hash is folded in last.
    /// </summary>
    private StateWithFloatValue noiseCancelingState;

    /// <summary>
    /// A compile-time constant of 2, shared by the type rather than stored per instance, so it does
    /// not affect equality or the hash.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 2;

    /// <summary>
    /// Because records compare EqualityContract, a ChatRenderConfig never equals a
    /// ChatCaptureConfig, even when all six shared members match.
    /// </summary>
    protected override Type EqualityContract => typeof(ChatRenderConfig);

    [JsonProperty("noiseReductionState")]
    public StateWithFloatValue NoiseReductionState
    {
        get => noiseReductionState;
        set => noiseReductionState = value;
    }

    [JsonProperty("volumeStabilizerState")]
    public StateWithFloatValue VolumeStabilizerState
    {
        get => volumeStabilizerState;
        set => volumeStabilizerState = value;
    }

    [JsonProperty("noiseGateState")]
    public StateWithFloatValue NoiseGateState
    {
        get => noiseGateState;
        set => noiseGateState = value;
    }

    [JsonProperty("automaticNoiseGateState")]
    public StateWithFloatValue AutomaticNoiseGateState
    {
        get => automaticNoiseGateState;
        set => automaticNoiseGateState = value;
    }

    [JsonProperty("equalizer")]
    public Equalizer Equalizer
    {
        get => equalizer;
        set => equalizer = value;
    }

    [JsonProperty("impactNoiseReductionState")]
    public StateWithFloatValue ImpactNoiseReductionState
    {
        get => impactNoiseReductionState;
        set => impactNoiseReductionState = value;
    }

    /// <summary>
    /// Only this key separates the JSON from the V1 shape; JSON lacking it still deserializes,
    /// keeping the constructor default.
    /// </summary>
    [JsonProperty("noiseCancelingState")]
    public StateWithFloatValue NoiseCancelingState
    {
        get => noiseCancelingState;
        set => noiseCancelingState = value;
    }

    /// <summary>
    /// Writes the base members, then a comma only if the base reported writing something, then
    /// seven name-value pairs; returning true signals to derived records that a separator is
    /// needed.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("NoiseReductionState = ");
        builder.Append(NoiseReductionState);
        builder.Append(", VolumeStabilizerState = ");
        builder.Append(VolumeStabilizerState);
        builder.Append(", NoiseGateState = ");
        builder.Append(NoiseGateState);
        builder.Append(", AutomaticNoiseGateState = ");
        builder.Append(AutomaticNoiseGateState);
        builder.Append(", Equalizer = ");
        builder.Append(Equalizer);
        builder.Append(", ImpactNoiseReductionState = ");
        builder.Append(ImpactNoiseReductionState);
        builder.Append(", NoiseCancelingState = ");
        builder.Append(NoiseCancelingState);
        return true;
    }

    /// <summary>
    /// Seeds with the base hash and folds in seven members by multiply-and-add in declaration
    /// order; unchecked allows wraparound, and changing the order changes every resulting hash.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(NoiseReductionState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(VolumeStabilizerState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(NoiseGateState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(AutomaticNoiseGateState);
            hashCode = hashCode * -1521134295 + EqualityComparer<Equalizer>.Default.GetHashCode(Equalizer);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(ImpactNoiseReductionState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(NoiseCancelingState);
            return hashCode;
        }
    }

    /// <summary>
    /// Short-circuits in listed order: the same reference is equal at once, otherwise the base must
    /// agree before any of the seven members is compared, and the first mismatch ends the check.
    /// </summary>
    public virtual bool Equals(ChatRenderConfig? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseReductionState, other!.NoiseReductionState) && EqualityComparer<StateWithFloatValue>.Default.Equals(VolumeStabilizerState, other.VolumeStabilizerState) && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseGateState, other.NoiseGateState) && EqualityComparer<StateWithFloatValue>.Default.Equals(AutomaticNoiseGateState, other.AutomaticNoiseGateState) && EqualityComparer<Equalizer>.Default.Equals(Equalizer, other.Equalizer) && EqualityComparer<StateWithFloatValue>.Default.Equals(ImpactNoiseReductionState, other.ImpactNoiseReductionState) && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseCancelingState, other.NoiseCancelingState));
    }

    /// <summary>
    /// The clone behind with-expressions: the base copy constructor runs first, then all seven
    /// fields are assigned from original.
    /// </summary>
    protected ChatRenderConfig(ChatRenderConfig original) : base(original)
    {
        noiseReductionState = original.noiseReductionState;
        volumeStabilizerState = original.volumeStabilizerState;
        noiseGateState = original.noiseGateState;
        automaticNoiseGateState = original.automaticNoiseGateState;
        equalizer = original.equalizer;
        impactNoiseReductionState = original.impactNoiseReductionState;
        noiseCancelingState = original.noiseCancelingState;
    }

    /// <summary>
    /// Same starting values as the V1 capture record for the six shared members; the
    /// noise-canceling state is the only one with a fractional second argument.
    /// </summary>
    public ChatRenderConfig()
    {
        noiseReductionState = new StateWithFloatValue(false, 0.0f);
        volumeStabilizerState = new StateWithFloatValue(false, 0.0f);
        noiseGateState = new StateWithFloatValue(false, -60.0f);
        automaticNoiseGateState = new StateWithFloatValue(false, 3.0f);
        equalizer = new Equalizer
        {
            IsEnabled = true
        };
        impactNoiseReductionState = new StateWithFloatValue(false, 0.0f);
        noiseCancelingState = new StateWithFloatValue(false, 0.9f);
    }
}
