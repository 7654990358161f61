using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioSettings;

/// <summary>
/// Defines the settings for smart volume.
/// </summary>
public record SmartVolume
{
    /// <summary>
    /// Gets or sets a value indicating whether smart volume is enabled.
    /// </summary>
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the volume level.
    /// </summary>
    [JsonProperty("volumeLevel")]
    public float VolumeLevel { get; set; } = 1.0f;

    /// <summary>
    /// Gets or sets the smart volume's loudness type.
    /// </summary>
    [JsonProperty("loudness")]
    public LoudnessType Loudness { get; set; }

    /// <summary>
    /// Defines the possible loudness types for the smart volume setting.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum LoudnessType
    {
        /// <summary>
        /// Extreme loudness.
        /// </summary>
        Extreme,

        /// <summary>
        /// Balanced loudness.
        /// </summary>
        Balanced,

        /// <summary>
        /// Soft loudness.
        /// </summary>
        Soft,
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartVolume"/> class.
    /// </summary>
    /// <param name="isEnabled">Whether smart volume is enabled or not.</param>
    /// <param name="volumeLevel">The desired volume level.</param>
    /// <param name="loudness">The desired loudness.</param>
    [JsonConstructor]
    public SmartVolume(bool isEnabled, float volumeLevel, LoudnessType loudness)
    {
        IsEnabled = isEnabled;
        // No range check is made: any float, including a negative value or NaN, is stored.
        VolumeLevel = volumeLevel;
        // Written to JSON as a camel-case name such as "balanced", so renaming a LoudnessType
        // member changes the saved text, and previously saved names no longer load.
        Loudness = loudness;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartVolume"/> class using the values
    /// from another <see cref="SmartVolume"/> instance.
    /// </summary>
    /// <param name="other">The other <see cref="SmartVolume"/> instance.</param>
    public SmartVolume(SmartVolume other)
    {
        // With-expressions on this record call this constructor. All fields are value types, so
        // the copy shares nothing with the source.
        ArgumentNullException.ThrowIfNull(other, nameof(other));

        IsEnabled = other.IsEnabled;
        VolumeLevel = other.VolumeLevel;
        Loudness = other.Loudness;
    }
}
