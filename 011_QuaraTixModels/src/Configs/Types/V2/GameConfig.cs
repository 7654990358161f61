/*
 * Holds eight playback-side audio settings as a VadConfig-derived record serialized by
 * Newtonsoft.Json under fixed keys. It mixes three StateWithFloatValue members, a SmartVolume, a
 * ParametricEQ, two floats and a bool. The public constructor builds defaults that deserialization
 * overwrites for each key present. Two members are never set there and rely on the field defaults
 * of 0 and false. Printing, hashing, equality and the copy constructor each cover all eight
 * members in declaration order, so a new member must be added to every one of them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Configs.Types.V2;

public record GameConfig : VadConfig
{
    /// <summary>
    /// Unlike the chat records, this type stores plain float and bool values next to object-typed
    /// members, so equality uses float and bool comparison for those.
    /// </summary>
    private StateWithFloatValue bassBoostState;
    private StateWithFloatValue trebleBoostState;
    private StateWithFloatValue voiceClarityState;
    private SmartVolume smartVolume;
    private float generalGain;
    private ParametricEQ parametricEq;
    private bool virtualSurroundState;
    private float reverbGainDB;

    /// <summary>
    /// Constant 2 for the type; it is not a per-instance value, so it never enters equality,
    /// hashing or the printed text.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 2;

    /// <summary>
    /// Returning the exact type makes record equality reject other VadConfig-derived records even
    /// when their base values match.
    /// </summary>
    protected override Type EqualityContract => typeof(GameConfig);

    [JsonProperty("bassBoostState")]
    public StateWithFloatValue BassBoostState
    {
        get => bassBoostState;
        set => bassBoostState = value;
    }

    [JsonProperty("trebleBoostState")]
    public StateWithFloatValue TrebleBoostState
    {
        get => trebleBoostState;
        set => trebleBoostState = value;
    }

    [JsonProperty("voiceClarityState")]
    public StateWithFloatValue VoiceClarityState
    {
        get => voiceClarityState;
        set => voiceClarityState = value;
    }

    [JsonProperty("smartVolume")]
    public SmartVolume SmartVolume
    {
        get => smartVolume;
        set => smartVolume = value;
    }

    /// <summary>
    /// Never assigned in the public constructor, so a new config and any JSON without this key
    /// leave it at 0.
    /// </summary>
    [JsonProperty("generalGain")]
    public float GeneralGain
    {
        get => generalGain;
        set => generalGain = value;
    }

    /// <summary>
    /// The JSON key is "parametricEQ" while the backing field is parametricEq; the attribute, not
    /// either C# name, decides the serialized spelling.
    /// </summary>
    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ
    {
        get => parametricEq;
        set => parametricEq = value;
    }

    /// <summary>
    /// Also left out of the constructor, so it defaults to false.
    /// </summary>
    [JsonProperty("virtualSurroundState")]
    public bool VirtualSurroundState
    {
        get => virtualSurroundState;
        set => virtualSurroundState = value;
    }

    [JsonProperty("reverbGainDB")]
    public float ReverbGainDB
    {
        get => reverbGainDB;
        set => reverbGainDB = value;
    }

    /// <summary>
    /// ToString calls this: a comma follows only if the base wrote members, then eight pairs; the
    /// floats and bool go through StringBuilder's value overloads.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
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
        builder.Append(", ReverbGainDB = ");
        builder.Append(ReverbGainDB);
        return true;
    }

    /// <summary>
    /// Folds the eight members into the base hash by multiplying by the constant and adding each
    /// member hash in turn; unchecked makes overflow wrap, and null object members add 0.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(BassBoostState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(TrebleBoostState);
            hashCode = hashCode * -1521134295 + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(VoiceClarityState);
            hashCode = hashCode * -1521134295 + EqualityComparer<SmartVolume>.Default.GetHashCode(SmartVolume);
            hashCode = hashCode * -1521134295 + EqualityComparer<float>.Default.GetHashCode(GeneralGain);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParametricEQ>.Default.GetHashCode(ParametricEQ);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(VirtualSurroundState);
            hashCode = hashCode * -1521134295 + EqualityComparer<float>.Default.GetHashCode(ReverbGainDB);
            return hashCode;
        }
    }

    /// <summary>
    /// The float members use float.Equals through the default comparer, so two configs whose gain
    /// is NaN compare equal, whereas == would call them different.
    /// </summary>
    public virtual bool Equals(GameConfig? other)
    {
        return ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<StateWithFloatValue>.Default.Equals(BassBoostState, other!.BassBoostState) && EqualityComparer<StateWithFloatValue>.Default.Equals(TrebleBoostState, other.TrebleBoostState) && EqualityComparer<StateWithFloatValue>.Default.Equals(VoiceClarityState, other.VoiceClarityState) && EqualityComparer<SmartVolume>.Default.Equals(SmartVolume, other.SmartVolume) && EqualityComparer<float>.Default.Equals(GeneralGain, other.GeneralGain) && EqualityComparer<ParametricEQ>.Default.Equals(ParametricEQ, other.ParametricEQ) && EqualityComparer<bool>.Default.Equals(VirtualSurroundState, other.VirtualSurroundState) && EqualityComparer<float>.Default.Equals(ReverbGainDB, other.ReverbGainDB));
    }

    /// <summary>
    /// Runs for with-expressions after the base copy; it assigns all eight fields, including the
    /// two the public constructor leaves at their defaults.
    /// </summary>
    protected GameConfig(GameConfig original) : base(original)
    {
        bassBoostState = original.bassBoostState;
        trebleBoostState = original.trebleBoostState;
        voiceClarityState = original.voiceClarityState;
        smartVolume = original.smartVolume;
        generalGain = original.generalGain;
        parametricEq = original.parametricEq;
        virtualSurroundState = original.virtualSurroundState;
        reverbGainDB = original.reverbGainDB;
    }

    public GameConfig()
    {
        // The three StateWithFloatValue members and the SmartVolume all start with false and 0 as
        // their first two arguments.
        bassBoostState = new StateWithFloatValue(false, 0.0f);
        trebleBoostState = new StateWithFloatValue(false, 0.0f);
        voiceClarityState = new StateWithFloatValue(false, 0.0f);
        smartVolume = new SmartVolume(false, 0.0f, SmartVolume.LoudnessType.Balanced);
        // Ten filters share 0.7071, 0 and PeakingEQ and differ only in the first and third
        // arguments: the five built with true take 35, 120, 1000, 6000 and 18000, and the five
        // with false take 1000, 2000, 4000, 8000 and 16000.
        parametricEq = new ParametricEQ(true, new Filter(true, 0.7071f, 35.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 120.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 6000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 18000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 2000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 4000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 8000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 16000.0f, 0.0f, Filter.FilterType.PeakingEQ));
        // The only float set explicitly; generalGain has no assignment and stays 0.
        reverbGainDB = -6.0f;
    }
}
