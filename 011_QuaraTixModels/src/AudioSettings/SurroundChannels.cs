using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings;

/// <summary>
/// Defines the settings for a surround channel.
/// </summary>
public record SurroundChannel
{
    /// <summary>
    /// Gets or sets the position of the surround channel.
    /// </summary>
    [JsonProperty("position")]
    public float Position { get; set; }

    /// <summary>
    /// Gets or sets the gain of the surround channel.
    /// </summary>
    [JsonProperty("gain")]
    public float Gain { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SurroundChannel"/> class.
    /// </summary>
    /// <param name="position">Position value of the surround channel.</param>
    /// <param name="gain">Gain value of the surround channel.</param>
    [JsonConstructor]
    public SurroundChannel(float position, float gain)
    {
        // The [JsonConstructor] attribute makes Newtonsoft build channels through this constructor
        // instead of the copy constructor, matching the "position" and "gain" JSON names to its
        // parameters.
        Position = position;
        Gain = gain;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SurroundChannel"/> class using the values from an existing instance.
    /// </summary>
    /// <param name="other">The <see cref="SurroundChannel"/> instance to be copied.</param>
    public SurroundChannel(SurroundChannel other)
    {
        // With-expressions on this record also run this constructor.
        ArgumentNullException.ThrowIfNull(other, nameof(other));

        Position = other.Position;
        Gain = other.Gain;
    }
}

/// <summary>
/// Defines the settings for different surround channels.
/// </summary>
public record SurroundChannels
{
    /// <summary>
    /// Gets or sets the settings for the Front Left channel.
    /// </summary>
    [JsonProperty("frontLeft")]
    public SurroundChannel FrontLeft { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Front Right channel.
    /// </summary>
    [JsonProperty("frontRight")]
    public SurroundChannel FrontRight { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Center channel.
    /// </summary>
    [JsonProperty("center")]
    public SurroundChannel Center { get; set; }

    /// <summary>
    /// Gets or sets the settings for the LFE channel.
    /// </summary>
    [JsonProperty("subWoofer")]
    public SurroundChannel SubWoofer { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Rear Left channel.
    /// </summary>
    [JsonProperty("rearLeft")]
    public SurroundChannel RearLeft { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Rear Right channel.
    /// </summary>
    [JsonProperty("rearRight")]
    public SurroundChannel RearRight { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Side Left channel.
    /// </summary>
    [JsonProperty("sideLeft")]
    public SurroundChannel SideLeft { get; set; }

    /// <summary>
    /// Gets or sets the settings for the Side Right channel.
    /// </summary>
    [JsonProperty("sideRight")]
    public SurroundChannel SideRight { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SurroundChannels"/> class.
    /// </summary>
    public SurroundChannels()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SurroundChannels"/> class using the values from an existing instance.
    /// </summary>
    /// <param name="other">The <see cref="SurroundChannels"/> instance to be copied.</param>
    public SurroundChannels(SurroundChannels other)
    {
        // The parameterless constructor leaves all eight channels null, and SurroundChannel's copy
        // constructor throws ArgumentNullException on null. Every channel must therefore be set
        // before copying or using a with-expression.
        ArgumentNullException.ThrowIfNull(other, nameof(other));

        // Each channel is copied into a new SurroundChannel, so changing a gain or position on the
        // copy leaves the source unchanged.
        FrontLeft = new SurroundChannel(other.FrontLeft);
        FrontRight = new SurroundChannel(other.FrontRight);
        Center = new SurroundChannel(other.Center);
        SubWoofer = new SurroundChannel(other.SubWoofer);
        RearLeft = new SurroundChannel(other.RearLeft);
        RearRight = new SurroundChannel(other.RearRight);
        SideLeft = new SurroundChannel(other.SideLeft);
        SideRight = new SurroundChannel(other.SideRight);
    }
}
