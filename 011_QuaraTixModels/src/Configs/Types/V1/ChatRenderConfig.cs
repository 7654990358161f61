/*
 * Holds the chat-render audio settings on top of VadConfig: five on/off-plus-number states and an
 * equalizer, each stored under its own JSON key. Every member override calls the base version
 * first and then appends or combines this type's six properties in the same fixed order. The
 * parameterless constructor fills in non-null defaults, so a newly built or partly deserialized
 * object has every property set.
 */
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Configs.Types.V1;

public record ChatRenderConfig : VadConfig
{
    /// <summary>
    /// The new modifier hides the base constant; code reading VadConfig.SchemaVersion gets the base
    /// value, not this one.
    /// </summary>
    [JsonIgnore]
    public new const int SchemaVersion = 1;

    /// <summary>
    /// Keeps this type from comparing equal to a VadConfig or any sibling type that holds the same
    /// base values.
    /// </summary>
    protected override Type EqualityContract => typeof(ChatRenderConfig);

    [JsonProperty("noiseReductionState")]
    public StateWithFloatValue NoiseReductionState { get; set; }

    [JsonProperty("volumeStabilizerState")]
    public StateWithFloatValue VolumeStabilizerState { get; set; }

    [JsonProperty("noiseGateState")]
    public StateWithFloatValue NoiseGateState { get; set; }

    [JsonProperty("automaticNoiseGateState")]
    public StateWithFloatValue AutomaticNoiseGateState { get; set; }

    [JsonProperty("equalizer")]
    public Configs.LegacyAudioSettings.Equalizer Equalizer { get; set; }

    [JsonProperty("impactNoiseReductionState")]
    public StateWithFloatValue ImpactNoiseReductionState { get; set; }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The ", " separator is added only when the base printed something, so the output has no
        // leading comma.
        if (base.PrintMembers(builder)) builder.Append(", ");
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

    public override int GetHashCode()
    {
        unchecked
        {
            // Chains from the base hash, so base values and this type's six properties all affect
            // the result; a null property contributes 0.
            var hashCode = base.GetHashCode();
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(NoiseReductionState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(VolumeStabilizerState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(NoiseGateState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(AutomaticNoiseGateState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<Configs.LegacyAudioSettings.Equalizer>.Default.GetHashCode(Equalizer);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(ImpactNoiseReductionState);
            return hashCode;
        }
    }

    public virtual bool Equals(ChatRenderConfig? other)
    {
        // other is dereferenced only after base.Equals(other) has returned true; the remaining
        // properties are compared by their own equality.
        return
            (object)this == other ||
            (base.Equals(other)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseReductionState, other!.NoiseReductionState)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(VolumeStabilizerState, other.VolumeStabilizerState)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(NoiseGateState, other.NoiseGateState)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(AutomaticNoiseGateState, other.AutomaticNoiseGateState)
             && EqualityComparer<Configs.LegacyAudioSettings.Equalizer>.Default.Equals(Equalizer, other.Equalizer)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(ImpactNoiseReductionState, other.ImpactNoiseReductionState));
    }

    /// <summary>
    /// Equalizer is a record class, so the copy shares the same Equalizer instance, and setting a
    /// band on one config changes it on the other too; with expressions make their copies through
    /// this constructor.
    /// </summary>
    protected ChatRenderConfig(ChatRenderConfig original) : base(original)
    {
        NoiseReductionState = original.NoiseReductionState;
        VolumeStabilizerState = original.VolumeStabilizerState;
        NoiseGateState = original.NoiseGateState;
        AutomaticNoiseGateState = original.AutomaticNoiseGateState;
        Equalizer = original.Equalizer;
        ImpactNoiseReductionState = original.ImpactNoiseReductionState;
    }

    public ChatRenderConfig()
    {
        // Each state is given an explicit default here; the noise gate starts disabled at -60 and
        // the automatic gate disabled at 3.
        NoiseReductionState = new StateWithFloatValue(false, 0.0f);
        VolumeStabilizerState = new StateWithFloatValue(false, 0.0f);
        NoiseGateState = new StateWithFloatValue(false, -60.0f);
        AutomaticNoiseGateState = new StateWithFloatValue(false, 3.0f);
        // The equalizer starts enabled with all ten bands at 0.
        Equalizer = new Configs.LegacyAudioSettings.Equalizer { IsEnabled = true };
        ImpactNoiseReductionState = new StateWithFloatValue(false, 0.0f);
    }
}
