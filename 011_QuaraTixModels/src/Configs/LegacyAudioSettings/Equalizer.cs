/*
 * Defines a ten-band equalizer setting with an on/off flag as a mutable record that
 * Newtonsoft.Json reads and writes under keys such as "enabled" and "31Hz". Equality, hashing and
 * text output are all written out by hand over the same eleven values. They visit the values in
 * one fixed order, so a new band must be added to the copy constructor, PrintMembers, GetHashCode
 * and Equals together. If one of them is missed, equal objects can hash differently or print
 * incompletely.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;

namespace QuaraTix.Models.Configs.LegacyAudioSettings;

public record Equalizer
{
    /// <summary>
    /// Equals compares this type token, so an instance of a type derived from Equalizer never
    /// equals a plain Equalizer, even when every band matches; GetHashCode also seeds from it.
    /// </summary>
    protected virtual Type EqualityContract => typeof(Equalizer);

    public Equalizer()
    {
    }

    /// <summary>
    /// Copies all eleven values, which are plain bool and float values, so later changes to either
    /// object do not affect the other; a null source throws ArgumentNullException before any field
    /// is written.
    /// </summary>
    public Equalizer(Equalizer other)
    {
        ArgumentNullException.ThrowIfNull(other);
        this.IsEnabled = other.IsEnabled;
        this.ThirtyOneHz = other.ThirtyOneHz;
        this.SixtyTwoHz = other.SixtyTwoHz;
        this.OneHundredTwentyFiveHz = other.OneHundredTwentyFiveHz;
        this.TwoHundredFiftyHz = other.TwoHundredFiftyHz;
        this.FiveHundredHz = other.FiveHundredHz;
        this.OnekHz = other.OnekHz;
        this.TwokHz = other.TwokHz;
        this.FourkHz = other.FourkHz;
        this.EightkHz = other.EightkHz;
        this.SixteenkHz = other.SixteenkHz;
    }

    /// <summary>
    /// Stays false when the object is built with the parameterless constructor and no JSON sets it.
    /// </summary>
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Each band gain is stored under a JSON key naming its frequency, and a key missing from the
    /// input leaves that band at 0.
    /// </summary>
    [JsonProperty("31Hz")]
    public float ThirtyOneHz { get; set; }

    [JsonProperty("62Hz")]
    public float SixtyTwoHz { get; set; }

    [JsonProperty("125Hz")]
    public float OneHundredTwentyFiveHz { get; set; }

    [JsonProperty("250Hz")]
    public float TwoHundredFiftyHz { get; set; }

    [JsonProperty("500Hz")]
    public float FiveHundredHz { get; set; }

    [JsonProperty("1000Hz")]
    public float OnekHz { get; set; }

    [JsonProperty("2000Hz")]
    public float TwokHz { get; set; }

    [JsonProperty("4000Hz")]
    public float FourkHz { get; set; }

    [JsonProperty("8000Hz")]
    public float EightkHz { get; set; }

    [JsonProperty("16000Hz")]
    public float SixteenkHz { get; set; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("Equalizer");
        stringBuilder.Append(" { ");
        // PrintMembers always returns true, so a space goes before the closing brace, giving for
        // example "Equalizer { IsEnabled = False, ThirtyOneHz = 0, ..., SixteenkHz = 0 }".
        if (PrintMembers(stringBuilder)) stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of letting the process overflow its
        // stack when printing nests very deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("IsEnabled = ");
        builder.Append(this.IsEnabled.ToString());
        builder.Append(", ThirtyOneHz = ");
        // float.ToString uses the current culture, so 1.5 prints as "1,5" under a culture with a
        // comma decimal separator; this text suits display, not round-tripping.
        builder.Append(this.ThirtyOneHz.ToString());
        builder.Append(", SixtyTwoHz = ");
        builder.Append(this.SixtyTwoHz.ToString());
        builder.Append(", OneHundredTwentyFiveHz = ");
        builder.Append(this.OneHundredTwentyFiveHz.ToString());
        builder.Append(", TwoHundredFiftyHz = ");
        builder.Append(this.TwoHundredFiftyHz.ToString());
        builder.Append(", FiveHundredHz = ");
        builder.Append(this.FiveHundredHz.ToString());
        builder.Append(", OnekHz = ");
        builder.Append(this.OnekHz.ToString());
        builder.Append(", TwokHz = ");
        builder.Append(this.TwokHz.ToString());
        builder.Append(", FourkHz = ");
        builder.Append(this.FourkHz.ToString());
        builder.Append(", EightkHz = ");
        builder.Append(this.EightkHz.ToString());
        builder.Append(", SixteenkHz = ");
        builder.Append(this.SixteenkHz.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Each value is folded in as hash * -1521134295 + valueHash inside unchecked, so
            // overflow wraps instead of throwing; for example, a seed of 1 and IsEnabled true
            // (bool hashes true as 1) gives -1521134295 + 1 = -1521134294.
            var hashCode = EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract);
            hashCode = (hashCode * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(this.IsEnabled);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.ThirtyOneHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.SixtyTwoHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.OneHundredTwentyFiveHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.TwoHundredFiftyHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.FiveHundredHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.OnekHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.TwokHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.FourkHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.EightkHz);
            hashCode = (hashCode * -1521134295) + EqualityComparer<float>.Default.GetHashCode(this.SixteenkHz);
            return hashCode;
        }
    }

    public virtual bool Equals(Equalizer? other)
    {
        // A reference match short-circuits; otherwise null fails, then the type tokens and each
        // value are compared in order. float.Equals treats NaN as equal to NaN, so two NaN bands
        // still compare equal.
        return
            (object)this == other ||
            ((object?)other != null
             && this.EqualityContract == other.EqualityContract
             && EqualityComparer<bool>.Default.Equals(this.IsEnabled, other.IsEnabled)
             && EqualityComparer<float>.Default.Equals(this.ThirtyOneHz, other.ThirtyOneHz)
             && EqualityComparer<float>.Default.Equals(this.SixtyTwoHz, other.SixtyTwoHz)
             && EqualityComparer<float>.Default.Equals(this.OneHundredTwentyFiveHz, other.OneHundredTwentyFiveHz)
             && EqualityComparer<float>.Default.Equals(this.TwoHundredFiftyHz, other.TwoHundredFiftyHz)
             && EqualityComparer<float>.Default.Equals(this.FiveHundredHz, other.FiveHundredHz)
             && EqualityComparer<float>.Default.Equals(this.OnekHz, other.OnekHz)
             && EqualityComparer<float>.Default.Equals(this.TwokHz, other.TwokHz)
             && EqualityComparer<float>.Default.Equals(this.FourkHz, other.FourkHz)
             && EqualityComparer<float>.Default.Equals(this.EightkHz, other.EightkHz)
             && EqualityComparer<float>.Default.Equals(this.SixteenkHz, other.SixteenkHz));
    }
}
