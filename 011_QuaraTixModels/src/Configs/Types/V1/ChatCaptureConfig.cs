/*
 * Holds six audio-processing settings as a record derived from VadConfig, serialized by
 * Newtonsoft.Json under fixed camelCase keys. The public constructor supplies the defaults, and
 * deserialization then overwrites whichever keys the JSON contains. The hand-written printing,
 * hashing, equality and copy members each walk the same six members in the same order. A new
 * member must be added to all four and to the constructor, or equality, hashes and copies will
 * ignore it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.LegacyAudioSettings;

namespace QuaraTix.Models.Configs.Types.V1;

public record ChatCaptureConfig : VadConfig
{
    /// <summary>
    /// The copy constructor assigns these backing fields directly, so the fields, not the
    /// properties, decide what a clone carries over.
    /// </summary>
    private StateWithFloatValue noiseReductionState;
    private StateWithFloatValue volumeStabilizerState;
    private StateWithFloatValue noiseGateState;
    private StateWithFloatValue automaticNoiseGateState;
    private Equalizer equalizer;

    private StateWithFloatValue impactNoiseReductionState;

    /// <summary>
    /// As a const the version belongs to the type, not to each instance, so it takes no part in
    /// equality, hashing or printing, and it reads 1 for every V1 config.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 1;

    /// <summary>
    /// Records compare EqualityContract when deciding equality, so returning the exact type keeps a
    /// ChatCaptureConfig from equalling another VadConfig-derived record that holds the same
    /// values.
    /// </summary>
    protected override Type EqualityContract => typeof(ChatCaptureConfig);

    /// <summary>
    /// The key is fixed by the attribute, so renaming the property does not change stored JSON; a
    /// key absent from the JSON keeps the constructor default, because Newtonsoft creates the
    /// object with the public parameterless constructor before setting properties.
    /// </summary>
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
    /// Feeds the record's ToString output. A true result from the base means it already wrote
    /// members, so a comma separator goes first, and returning true tells any derived record to do
    /// the same.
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
        return true;
    }

    /// <summary>
    /// Starts from the base hash, then for each member in declaration order multiplies by the
    /// constant and adds that member's hash; unchecked lets the product wrap on overflow instead of
    /// throwing, and a null member contributes 0.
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
            return hashCode;
        }
    }

    /// <summary>
    /// Runs the base comparison first, and reads other's members only after it returns true;
    /// EqualityComparer&lt;T&gt;.Default counts two null members as equal and a null against a
    /// non-null as different.
    /// </summary>
    public virtual bool Equals(ChatCaptureConfig? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseReductionState, other!.NoiseReductionState) && EqualityComparer<StateWithFloatValue>.Default.Equals(VolumeStabilizerState, other.VolumeStabilizerState) && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseGateState, other.NoiseGateState) && EqualityComparer<StateWithFloatValue>.Default.Equals(AutomaticNoiseGateState, other.AutomaticNoiseGateState) && EqualityComparer<Equalizer>.Default.Equals(Equalizer, other.Equalizer) && EqualityComparer<StateWithFloatValue>.Default.Equals(ImpactNoiseReductionState, other.ImpactNoiseReductionState));
    }

    /// <summary>
    /// The record's clone, which with-expressions use, runs this constructor: the base part is
    /// copied first, then each field is assigned from original.
    /// </summary>
    protected ChatCaptureConfig(ChatCaptureConfig original) : base(original)
    {
        noiseReductionState = original.noiseReductionState;
        volumeStabilizerState = original.volumeStabilizerState;
        noiseGateState = original.noiseGateState;
        automaticNoiseGateState = original.automaticNoiseGateState;
        equalizer = original.equalizer;
        impactNoiseReductionState = original.impactNoiseReductionState;
    }

    /// <summary>
    /// Every state is built with false as its first argument; the noise gate starts at -60 and the
    /// automatic gate at 3, and the equalizer is the only member created with IsEnabled true.
    /// </summary>
    public ChatCaptureConfig()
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
    }
}
