using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings;

/// <summary>
/// Defines the settings for a state with a float value.
/// </summary>
public record StateWithFloatValue
{
    /// <summary>
    /// Gets or sets a value indicating whether a state is enabled.
    /// </summary>
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the details of a state with a float value.
    /// </summary>
    [JsonProperty("value")]
    public float Value { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="StateWithFloatValue"/> class.
    /// </summary>
    /// <param name="isEnabled">Indicates whether the state is enabled.</param>
    /// <param name="value">The value associated with the state.</param>
    [JsonConstructor]
    public StateWithFloatValue(bool isEnabled, float value)
    {
        IsEnabled = isEnabled;
        // Stored as given; no range or NaN check is made.
        Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StateWithFloatValue"/> class using the values
    /// from another <see cref="StateWithFloatValue"/> instance.
    /// </summary>
    /// <param name="other">The other <see cref="StateWithFloatValue"/> instance.</param>
    public StateWithFloatValue(StateWithFloatValue other)
    {
        // With-expressions call this constructor too. Both fields are value types, so the copy is
        // fully independent of the source.
        ArgumentNullException.ThrowIfNull(other, nameof(other));

        IsEnabled = other.IsEnabled;
        Value = other.Value;
    }
}
