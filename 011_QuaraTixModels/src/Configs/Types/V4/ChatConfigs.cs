using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Configs.Types.V4;

/// <summary>
/// Represents the common configuration settings for a chat audio processing object.
/// </summary>
public record BaseCaptureConfig : VadConfig {
    /// <summary>
    /// Each field below must also appear in PrintMembers, GetHashCode, Equals and the copy
    /// constructor. Leaving one out drops it from the text, from equality or from `with` copies.
    /// </summary>
    private StateWithFloatValue noiseReductionState;
    private StateWithFloatValue volumeStabilizerState;
    private StateWithFloatValue noiseGateState;
    private StateWithFloatValue automaticNoiseGateState;
    private ParametricEQ parametricEQ;
    private StateWithFloatValue impactNoiseReductionState;
    private StateWithFloatValue noiseCancelingState;
    private bool acousticEchoCancelingState;

    /// <summary>
    /// The JSON key comes from this string, not from the property name. Changing the string stops
    /// it matching settings already saved.
    /// </summary>
    [JsonProperty("noiseReductionState")]
    public StateWithFloatValue NoiseReductionState {
        get => noiseReductionState;
        set => noiseReductionState = value;
    }

    [JsonProperty("volumeStabilizerState")]
    public StateWithFloatValue VolumeStabilizerState {
        get => volumeStabilizerState;
        set => volumeStabilizerState = value;
    }

    [JsonProperty("noiseGateState")]
    public StateWithFloatValue NoiseGateState {
        get => noiseGateState;
        set => noiseGateState = value;
    }

    [JsonProperty("automaticNoiseGateState")]
    public StateWithFloatValue AutomaticNoiseGateState {
        get => automaticNoiseGateState;
        set => automaticNoiseGateState = value;
    }

    [JsonProperty("parametricEQ")]
    public ParametricEQ ParametricEQ {
        get => parametricEQ;
        set => parametricEQ = value;
    }

    [JsonProperty("impactNoiseReductionState")]
    public StateWithFloatValue ImpactNoiseReductionState {
        get => impactNoiseReductionState;
        set => impactNoiseReductionState = value;
    }

    [JsonProperty("noiseCancelingState")]
    public StateWithFloatValue NoiseCancelingState {
        get => noiseCancelingState;
        set => noiseCancelingState = value;
    }

    [JsonProperty("acousticEchoCancelingState")]
    public bool AcousticEchoCancelingState {
        get => acousticEchoCancelingState;
        set => acousticEchoCancelingState = value;
    }

    /// <summary>
    /// Prints the members of the object in a string builder.
    /// </summary>
    /// <param name="builder">The string builder to append the members to.</param>
    /// <returns>true if the members were printed successfully.</returns>
    protected override bool PrintMembers(StringBuilder builder) {
        // The base returns true only when it wrote members, so the separator goes in only after
        // base output.
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }

        builder.Append($"NoiseReductionState = {NoiseReductionState}");
        builder.Append($", VolumeStabilizerState = {VolumeStabilizerState}");
        builder.Append($", NoiseGateState = {NoiseGateState}");
        builder.Append($", AutomaticNoiseGateState = {AutomaticNoiseGateState}");
        builder.Append($", ParametricEQ = {ParametricEQ}");
        builder.Append($", ImpactNoiseReductionState = {ImpactNoiseReductionState}");
        builder.Append($", NoiseCancelingState = {NoiseCancelingState}");
        builder.Append($", AcousticEchoCancelingState = {AcousticEchoCancelingState.ToString()}");
        return true;
    }

    /// <summary>
    /// Returns the hash code for the current BaseCaptureConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        // Starting from the base hash, each field is folded in as hash * multiplier + fieldHash,
        // so field order changes the result. unchecked lets the multiply wrap on overflow instead
        // of throwing. Every field compared in Equals must be hashed here too, so equal configs
        // hash equally.
        const int multiplier = -1521134295;
        unchecked {
            int hash = base.GetHashCode();
            // EqualityComparer.Default gives null a fixed hash, so an unset member does not throw.
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(noiseReductionState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(volumeStabilizerState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(noiseGateState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(automaticNoiseGateState);
            hash = hash * multiplier + EqualityComparer<ParametricEQ>.Default.GetHashCode(parametricEQ);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(impactNoiseReductionState);
            hash = hash * multiplier + EqualityComparer<StateWithFloatValue>.Default.GetHashCode(noiseCancelingState);
            hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(acousticEchoCancelingState);
            return hash;
        }
    }

    /// <summary>
    /// Determines whether the current object is equal to the specified BaseCaptureConfig object.
    /// </summary>
    /// <param name="other">The BaseCaptureConfig object to compare.</param>
    /// <returns>True if the objects are equal, false otherwise.</returns>
    public virtual bool Equals(BaseCaptureConfig? other) {
        // && binds tighter than ||, so this reads as: same reference, or base equal and every
        // field equal. The fields of other are read only after base.Equals(other) returns true, so
        // a null other has to be rejected there.
        return ReferenceEquals(this, other) ||
            base.Equals(other) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(noiseReductionState, other.noiseReductionState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(volumeStabilizerState, other.volumeStabilizerState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(noiseGateState, other.noiseGateState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(automaticNoiseGateState, other.automaticNoiseGateState) &&
            EqualityComparer<ParametricEQ>.Default.Equals(parametricEQ, other.parametricEQ) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(impactNoiseReductionState, other.impactNoiseReductionState) &&
            EqualityComparer<StateWithFloatValue>.Default.Equals(noiseCancelingState, other.noiseCancelingState) &&
            EqualityComparer<bool>.Default.Equals(acousticEchoCancelingState, other.acousticEchoCancelingState);
    }

    /// <summary>
    /// Used by `with` expressions. Members are assigned, not cloned, so any reference-typed member
    /// is shared between the copy and the original.
    /// </summary>
    protected BaseCaptureConfig(BaseCaptureConfig original) : base(original) {
        noiseReductionState = original.noiseReductionState;
        volumeStabilizerState = original.volumeStabilizerState;
        noiseGateState = original.noiseGateState;
        automaticNoiseGateState = original.automaticNoiseGateState;
        parametricEQ = original.parametricEQ;
        impactNoiseReductionState = original.impactNoiseReductionState;
        noiseCancelingState = original.noiseCancelingState;
        acousticEchoCancelingState = original.acousticEchoCancelingState;
    }

    /// <summary>
    /// Newtonsoft.Json calls this parameterless constructor before applying stored values, so keys
    /// missing from saved JSON keep the defaults set here.
    /// </summary>
    public BaseCaptureConfig() : base() {
        noiseReductionState = new StateWithFloatValue(false, 0.0f);
        volumeStabilizerState = new StateWithFloatValue(false, 0.0f);
        noiseGateState = new StateWithFloatValue(false, -60.0f);
        automaticNoiseGateState = new StateWithFloatValue(false, 3.0f);

        // Ten filters: five enabled at 35, 120, 1000, 6000 and 18000, then five disabled at 1000,
        // 2000, 4000, 8000 and 16000, each double the last. BaseGameApoConfig repeats this list as
        // its own literal, so editing one leaves the other unchanged.
        parametricEQ = new ParametricEQ(true, new Filter(true, 0.7071f, 35.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 120.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 6000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(true, 0.7071f, 18000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 1000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 2000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 4000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 8000.0f, 0.0f, Filter.FilterType.PeakingEQ), new Filter(false, 0.7071f, 16000.0f, 0.0f, Filter.FilterType.PeakingEQ));

        impactNoiseReductionState = new StateWithFloatValue(false, 0.0f);
        noiseCancelingState = new StateWithFloatValue(false, 0.9f);
        acousticEchoCancelingState = false;
    }
}

/// <summary>
/// Represents the chat capture configuration.
/// </summary>
public record ChatCaptureConfig : QuaraTix.Models.Configs.Types.BaseCaptureConfig {
    /// <summary>
    /// This type inherits the BaseCaptureConfig of the parent namespace, not the one above, so the
    /// constructor above never runs for it. A const is static, so the version is not written into
    /// the JSON.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 4;

    /// <summary>
    /// Returns a value indicating whether two objects are equal.
    /// </summary>
    /// <param name="other">The object to compare with this object.</param>
    /// <returns>true if the objects are equal; otherwise, false.</returns>
    public virtual bool Equals(ChatCaptureConfig? other) {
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
    /// Returns the hash code for the current ChatCaptureConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// Adds nothing to the base copy. A field added to this type must be copied here.
    /// </summary>
    protected ChatCaptureConfig(ChatCaptureConfig original) : base(original) {
    }

    public ChatCaptureConfig() : base() {
    }
}

/// <summary>
/// Represents a chat render configuration.
/// </summary>
public record ChatRenderConfig : QuaraTix.Models.Configs.Types.BaseCaptureConfig {
    /// <summary>
    /// Same parent-namespace base and const rule as ChatCaptureConfig.
    /// </summary>
    [JsonIgnore]
    public const int SchemaVersion = 4;

    /// <summary>
    /// Runs after the base constructor and turns off the noise-cancelling state the base created,
    /// keeping its value. NoiseCancelingState must be non-null by then or this throws. Values
    /// loaded from JSON are applied later and override this.
    /// </summary>
    public ChatRenderConfig() : base() {
        NoiseCancelingState.IsEnabled = false;
    }

    /// <summary>
    /// Returns a value indicating whether two objects are equal.
    /// </summary>
    /// <param name="other">The object to compare with this object.</param>
    /// <returns>true if the objects are equal; otherwise, false.</returns>
    public virtual bool Equals(ChatRenderConfig? other) {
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
    /// Returns the hash code for the current ChatRenderConfig.
    /// </summary>
    /// <returns>The hash code for the object.</returns>
    public override int GetHashCode() {
        return base.GetHashCode();
    }

    protected ChatRenderConfig(ChatRenderConfig original) : base(original) {
    }
}
