/*
 * Holds the game audio settings on top of VadConfig: three boost or clarity states, smart volume,
 * a general gain, a ten-filter parametric EQ and a surround flag, each mapped to a JSON key. The
 * printing, hashing and equality overrides call the base version first and then handle this type's
 * seven properties in one fixed order. A new property has to be added to all of them and to the
 * copy constructor. The parameterless constructor builds defaults for every property except
 * GeneralGain and VirtualSurroundState.
 */
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Configs.Types.V1;

public record GameConfig : VadConfig
{
    [JsonIgnore]
    public new const int SchemaVersion = 1;

    /// <summary>
    /// Keeps a GameConfig from ever equalling a ChatRenderConfig or a VadConfig with the same base
    /// values.
    /// </summary>
    protected override Type EqualityContract => typeof(GameConfig);

    [JsonProperty("bassBoostState")]
    public StateWithFloatValue BassBoostState { get; set; }

    [JsonProperty("trebleBoostState")]
    public StateWithFloatValue TrebleBoostState { get; set; }

    [JsonProperty("voiceClarityState")]
    public StateWithFloatValue VoiceClarityState { get; set; }

    [JsonProperty("smartVolume")]
    public SmartVolume SmartVolume { get; set; }

    /// <summary>
    /// Not set by the parameterless constructor, so it stays 0 unless JSON supplies "generalGain".
    /// </summary>
    [JsonProperty("generalGain")]
    public float GeneralGain { get; set; }

    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ { get; set; }

    [JsonProperty("virtualSurroundState")]
    public bool VirtualSurroundState { get; set; }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base output is followed by ", " only if the base reported that it wrote members.
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("BassBoostState = ");
        builder.Append(BassBoostState);
        builder.Append(", TrebleBoostState = ");
        builder.Append(TrebleBoostState);
        builder.Append(", VoiceClarityState = ");
        builder.Append(VoiceClarityState);
        builder.Append(", SmartVolume = ");
        builder.Append(SmartVolume);
        builder.Append(", GeneralGain = ");
        builder.Append(GeneralGain);
        builder.Append(", ParametricEQ = ");
        builder.Append(ParametricEQ);
        builder.Append(", VirtualSurroundState = ");
        builder.Append(VirtualSurroundState);
        return true;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Starts from the base hash and folds in each property with the same wrapping
            // multiply-and-add; a null reference property adds 0.
            var hashCode = base.GetHashCode();
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(BassBoostState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(TrebleBoostState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(VoiceClarityState);
            hashCode = (hashCode * -1521134295) + EqualityComparer<SmartVolume>.Default.GetHashCode(SmartVolume);
            // GeneralGain hashes through float's own hash, matching the float.Equals comparison
            // used in Equals.
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(GeneralGain);
            hashCode = (hashCode * -1521134295) + EqualityComparer<ParametricEQ>.Default.GetHashCode(ParametricEQ);
            hashCode = (hashCode * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(VirtualSurroundState);
            return hashCode;
        }
    }

    public virtual bool Equals(GameConfig? other)
    {
        // Reference identity returns true at once; otherwise the base comparison runs first, and
        // other is dereferenced only after it succeeds.
        return
            (object)this == other ||
            (base.Equals(other)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(BassBoostState, other!.BassBoostState)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(TrebleBoostState, other.TrebleBoostState)
             && EqualityComparer<StateWithFloatValue>.Default.Equals(VoiceClarityState, other.VoiceClarityState)
             && EqualityComparer<SmartVolume>.Default.Equals(SmartVolume, other.SmartVolume)
             && EqualityComparer<float>.Default.Equals(GeneralGain, other.GeneralGain)
             && EqualityComparer<ParametricEQ>.Default.Equals(ParametricEQ, other.ParametricEQ)
             && EqualityComparer<bool>.Default.Equals(VirtualSurroundState, other.VirtualSurroundState));
    }

    /// <summary>
    /// Property values are copied as they are, with no deep copy made here; with expressions on
    /// this record copy through this constructor.
    /// </summary>
    protected GameConfig(GameConfig original) : base(original)
    {
        BassBoostState = original.BassBoostState;
        TrebleBoostState = original.TrebleBoostState;
        VoiceClarityState = original.VoiceClarityState;
        SmartVolume = original.SmartVolume;
        GeneralGain = original.GeneralGain;
        ParametricEQ = original.ParametricEQ;
        VirtualSurroundState = original.VirtualSurroundState;
    }

    public GameConfig()
    {
        BassBoostState = new StateWithFloatValue(false, 0.0f);
        TrebleBoostState = new StateWithFloatValue(false, 0.0f);
        VoiceClarityState = new StateWithFloatValue(false, 0.0f);
        // Smart volume starts disabled, with 0 and the Balanced loudness type.
        SmartVolume = new SmartVolume(false, 0.0f, SmartVolume.LoudnessType.Balanced);
        // The EQ gets ten PeakingEQ filters, all built with 0.7071 and 0. The first five are
        // enabled, with third arguments 35, 120, 1000, 6000 and 18000. The last five are disabled,
        // with 1000, 2000, 4000, 8000 and 16000.
        ParametricEQ = new ParametricEQ(true, new Filter(true, 0.7071f, 35.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 120.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 6000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 18000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 2000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 4000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 8000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 16000.0f, 0.0f, Filter.FilterType.PeakingEQ));
    }
}
