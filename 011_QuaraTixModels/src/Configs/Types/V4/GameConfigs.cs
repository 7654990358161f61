using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Configs.Types.V4;

/// <summary>
/// Represents the common configuration settings for a Game Audio Processing Object (APO).
/// </summary>
public record BaseGameApoConfig : VadConfig {
    /// <summary>
    /// Each field below must also appear in PrintMembers, GetHashCode, Equals and the copy
    /// constructor, or it is lost from the text, from equality or from `with` copies.
    /// </summary>
    private StateWithFloatValue bassBoostState;
    private StateWithFloatValue trebleBoostState;
    private StateWithFloatValue voiceClarityState;
    private SmartVolume smartVolume;
    /// <summary>
    /// generalGain, virtualSurroundState and formFactor are never set in the constructor, so they
    /// start at their type defaults: 0, false and the default FormFactor.
    /// </summary>
    private float generalGain;
    private ParametricEQ parametricEQ;
    private bool virtualSurroundState;
    private SurroundChannels virtualSurroundChannels;
    private float reverbGainDB;
    private FormFactor formFactor;

    /// <summary>
    /// The JSON key comes from this string, not from the property name. Changing the string stops
    /// it matching settings already saved.
    /// </summary>
    [JsonProperty("bassBoostState")]
    public StateWithFloatValue BassBoostState {
        get => bassBoostState;
        set => bassBoostState = value;
    }

    [JsonProperty("trebleBoostState")]
    public StateWithFloatValue TrebleBoostState {
        get => trebleBoostState;
        set => trebleBoostState = value;
    }

    [JsonProperty("voiceClarityState")]
    public StateWithFloatValue VoiceClarityState {
        get => voiceClarityState;
        set => voiceClarityState = value;
    }

    [JsonProperty("smartVolume")]
    public SmartVolume SmartVolume {
        get => smartVolume;
        set => smartVolume = value;
    }

    [JsonProperty("generalGain")]
    public float GeneralGain {
        get => generalGain;
        set => generalGain = value;
    }

    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ {
        get => parametricEQ;
        set => parametricEQ = value;
    }

    [JsonProperty("virtualSurroundState")]
    public bool VirtualSurroundState {
        get => virtualSurroundState;
        set => virtualSurroundState = value;
    }

    [JsonProperty("virtualSurroundChannels")]
    public SurroundChannels VirtualSurroundChannels {
        get => virtualSurroundChannels;
        set => virtualSurroundChannels = value;
    }

    [JsonProperty("reverbGainDB")]
    public float ReverbGainDB {
        get => reverbGainDB;
        set => reverbGainDB = value;
    }

    [JsonProperty("formFactor")]
    public FormFactor FormFactor {
        get => formFactor;
        set => formFactor = value;
    }

    /// <summary>
    /// Prints the members of the object in a string builder.
    /// </summary>
    /// <param name="builder">The string builder to append the members to.</param>
    /// <returns>true if the members were printed successfully.</returns>
    protected override bool PrintMembers(StringBuilder builder) {
        // The separator is added only when the base reports it wrote members.
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append($"BassBoostState = {BassBoostState}");
        builder.Append($", TrebleBoostState = {TrebleBoostState}");
        builder.Append($", VoiceClarityState = {VoiceClarityState}");
        builder.Append($", SmartVolume = {SmartVolume}");
        // Float ToString() uses the current culture, so the decimal separator in this text differs
        // between machines.
        builder.Append($", GeneralGain = {GeneralGain.ToString()}");
        builder.Append($", ParametricEQ = {ParametricEQ}");
        builder.Append($", VirtualSurroundState = {VirtualSurroundState.ToString()}");
        builder.Append($", VirtualSurroundChannels = {VirtualSurroundChannels}");
        builder.Append($", ReverbGainDB = {ReverbGainDB.ToString()}");
        builder.Append($", FormFactor = {FormFactor.ToString()}");
        return true;
    }

    /// <summary>
    /// Returns the hash code for the current BaseGameApoConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        // Each field is folded in as hash * multiplier + fieldHash after the base hash, so order
        // matters. unchecked lets overflow wrap instead of throwing. Keep this list identical to
        // the one in Equals.
        const int multiplier = -1521134295;
        unchecked {
            int hash = base.GetHashCode();
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(bassBoostState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(trebleBoostState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(voiceClarityState);
            hash = hash * multiplier + EqualityComparer<SmartVolume>.Default.GetHashCode(smartVolume);
            hash = hash * multiplier + EqualityComparer<float>.Default.GetHashCode(generalGain);
            hash = hash * multiplier + EqualityComparer<ParametricEQ>.Default.GetHashCode(parametricEQ);
            hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(virtualSurroundState);
            hash = hash * multiplier + EqualityComparer<SurroundChannels>.Default.GetHashCode(virtualSurroundChannels);
            hash = hash * multiplier + EqualityComparer<float>.Default.GetHashCode(reverbGainDB);
            hash = hash * multiplier + EqualityComparer<FormFactor>.Default.GetHashCode(formFactor);
            return hash;
        }
    }

    /// <summary>
    /// Determines whether the current object is equal to the specified BaseGameApoConfig object.
    /// </summary>
    /// <param name="other">The BaseGameApoConfig object to compare.</param>
    /// <returns>True if the objects are equal, false otherwise.</returns>
    public virtual bool Equals(BaseGameApoConfig? other) {
        // Fields are read from other only after base.Equals(other) is true, so a null other must
        // be rejected there. Gains go through float.Equals, not ==, so two NaN values count as
        // equal and a config holding NaN still equals itself.
        return ReferenceEquals(this, other) ||
            base.Equals(other) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(bassBoostState, other.bassBoostState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(trebleBoostState, other.trebleBoostState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(voiceClarityState, other.voiceClarityState) &&
            EqualityComparer<SmartVolume>.Default.Equals(smartVolume, other.smartVolume) &&
            EqualityComparer<float>.Default.Equals(generalGain, other.generalGain) &&
            EqualityComparer<ParametricEQ>.Default.Equals(parametricEQ, other.parametricEQ) &&
            EqualityComparer<bool>.Default.Equals(virtualSurroundState, other.virtualSurroundState) &&
            EqualityComparer<SurroundChannels>.Default.Equals(virtualSurroundChannels, other.virtualSurroundChannels) &&
            EqualityComparer<float>.Default.Equals(reverbGainDB, other.reverbGainDB) &&
            EqualityComparer<FormFactor>.Default.Equals(formFactor, other.formFactor);
    }

    /// <summary>
    /// Used by `with` expressions. Members are assigned as they are, so any reference-typed member
    /// is shared between the copy and the original.
    /// </summary>
    protected BaseGameApoConfig(BaseGameApoConfig original) : base(original) {
        bassBoostState = original.bassBoostState;
        trebleBoostState = original.trebleBoostState;
        voiceClarityState = original.voiceClarityState;
        smartVolume = original.smartVolume;
        generalGain = original.generalGain;
        parametricEQ = original.parametricEQ;
        virtualSurroundState = original.virtualSurroundState;
        virtualSurroundChannels = original.virtualSurroundChannels;
        reverbGainDB = original.reverbGainDB;
        formFactor = original.formFactor;
    }

    /// <summary>
    /// Newtonsoft.Json runs this before applying stored values, so keys absent from saved JSON keep
    /// these defaults.
    /// </summary>
    public BaseGameApoConfig() : base() {
        bassBoostState = new StateWithFloatValue(false, 0.0f);
        trebleBoostState = new StateWithFloatValue(false, 0.0f);
        voiceClarityState = new StateWithFloatValue(false, 0.0f);
        smartVolume = new SmartVolume(false, 0.0f, SmartVolume.LoudnessType.Balanced);

        // Same ten filters as the chat default, written out separately: five enabled at 35, 120,
        // 1000, 6000 and 18000, and five disabled, doubling from 1000 to 16000.
        parametricEQ = new ParametricEQ(true, new Filter(true, 0.7071f, 35.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 120.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 6000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 18000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 2000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 4000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 8000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 16000.0f, 0.0f, Filter.FilterType.PeakingEQ));
        // Each left channel takes a positive first value and its right partner the negated one:
        // ±30 front, ±90 side, ±150 rear. Center and SubWoofer both sit at 0, and every second
        // value is 0.
        virtualSurroundChannels = new() {
            FrontLeft = new SurroundChannel(30.0f, 0.0f),
            FrontRight = new SurroundChannel(-30.0f, 0.0f),
            Center = new SurroundChannel(0.0f, 0.0f),
            SubWoofer = new SurroundChannel(0.0f, 0.0f),
            RearLeft = new SurroundChannel(150.0f, 0.0f),
            RearRight = new SurroundChannel(-150.0f, 0.0f),
            SideLeft = new SurroundChannel(90.0f, 0.0f),
            SideRight = new SurroundChannel(-90.0f, 0.0f)
        };

        // Unlike generalGain, which stays 0, reverb gain starts at -6.0.
        reverbGainDB = -6.0f;
    }
}

/// <summary>
/// Represents a game configuration.
/// </summary>
public record GameConfig : QuaraTix.Models.Configs.Types.BaseGameApoConfig {
    /// <summary>
    /// Inherits BaseGameApoConfig from the parent namespace, not the one above, so the constructor
    /// above never runs for it. A const is static and is not written into the JSON.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 4;

    /// <summary>
    /// Returns a value indicating whether two objects are equal.
    /// </summary>
    /// <param name="other">The object to compare with this object.</param>
    /// <returns>true if the objects are equal; otherwise, false.</returns>
    public virtual bool Equals(GameConfig? other) {
        // Adds no members, so equality rests entirely on the base.
        return ReferenceEquals(this, other) || base.Equals(other);
    }

    /// <summary>
    /// Prints the members of the object.
    /// </summary>
    /// <param name="builder">The StringBuilder to append the member information to.</param>
    /// <returns>true if the members were printed successfully; otherwise, false.</returns>
    protected override bool PrintMembers(StringBuilder builder) {
        return base.PrintMembers(builder);
    }

    /// <summary>
    /// Returns the hash code for the current GameConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        return base.GetHashCode();
    }

    protected GameConfig(GameConfig original) : base(original) {
    }

    public GameConfig() : base() {
    }
}

/// <summary>
/// Represents a media configuration.
/// </summary>
public record MediaConfig : QuaraTix.Models.Configs.Types.BaseGameApoConfig {
    /// <summary>
    /// Same parent-namespace base and const rule as GameConfig.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 4;

    /// <summary>
    /// Returns a value indicating whether two objects are equal.
    /// </summary>
    /// <param name="other">The object to compare with this object.</param>
    /// <returns>true if the objects are equal; otherwise, false.</returns>
    public virtual bool Equals(MediaConfig? other) {
        // Adds no members, so equality rests entirely on the base.
        return ReferenceEquals(this, other) || base.Equals(other);
    }

    /// <summary>
    /// Prints the members of the object.
    /// </summary>
    /// <param name="builder">The StringBuilder to append the member information to.</param>
    /// <returns>true if the members were printed successfully; otherwise, false.</returns>
    protected override bool PrintMembers(StringBuilder builder) {
        return base.PrintMembers(builder);
    }

    /// <summary>
    /// Returns the hash code for the current MediaConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        return base.GetHashCode();
    }

    protected MediaConfig(MediaConfig original) : base(original) {
    }

    public MediaConfig() : base() {
    }
}
