using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings;

/// <summary>
/// Defines the settings for the parametric equalizer.
/// </summary>
public record ParametricEQ
{
    /// <summary>
    /// Gets or sets a value indicating whether the parametric equalizer is enabled.
    /// </summary>
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the first filter.
    /// </summary>
    [JsonProperty("filter1")]
    public Filter Filter1 { get; set; }

    /// <summary>
    /// Gets or sets the second filter.
    /// </summary>
    [JsonProperty("filter2")]
    public Filter Filter2 { get; set; }

    /// <summary>
    /// Gets or sets the third filter.
    /// </summary>
    [JsonProperty("filter3")]
    public Filter Filter3 { get; set; }

    /// <summary>
    /// Gets or sets the fourth filter.
    /// </summary>
    [JsonProperty("filter4")]
    public Filter Filter4 { get; set; }

    /// <summary>
    /// Gets or sets the fifth filter.
    /// </summary>
    [JsonProperty("filter5")]
    public Filter Filter5 { get; set; }

    /// <summary>
    /// Gets or sets the sixth filter.
    /// </summary>
    [JsonProperty("filter6")]
    public Filter Filter6 { get; set; }

    /// <summary>
    /// Gets or sets the seventh filter.
    /// </summary>
    [JsonProperty("filter7")]
    public Filter Filter7 { get; set; }

    /// <summary>
    /// Gets or sets the eighth filter.
    /// </summary>
    [JsonProperty("filter8")]
    public Filter Filter8 { get; set; }

    /// <summary>
    /// Gets or sets the ninth filter.
    /// </summary>
    [JsonProperty("filter9")]
    public Filter Filter9 { get; set; }

    /// <summary>
    /// Gets or sets the tenth filter.
    /// </summary>
    [JsonProperty("filter10")]
    public Filter Filter10 { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParametricEQ"/> class.
    /// </summary>
    /// <param name="isEnabled">Indicates whether the parametric equalizer is enabled.</param>
    /// <param name="filter1">The first filter.</param>
    /// <param name="filter2">The second filter.</param>
    /// <param name="filter3">The third filter.</param>
    /// <param name="filter4">The fourth filter.</param>
    /// <param name="filter5">The fifth filter.</param>
    /// <param name="filter6">The sixth filter.</param>
    /// <param name="filter7">The seventh filter.</param>
    /// <param name="filter8">The eighth filter.</param>
    /// <param name="filter9">The ninth filter.</param>
    /// <param name="filter10">The tenth filter.</param>
    [JsonConstructor]
    public ParametricEQ(
        bool isEnabled,
        Filter filter1,
        Filter filter2,
        Filter filter3,
        Filter filter4,
        Filter filter5,
        Filter filter6,
        Filter filter7,
        Filter filter8,
        Filter filter9,
        Filter filter10)
    {
        // Filters are stored as given, with no null check.
        IsEnabled = isEnabled;
        Filter1 = filter1;
        Filter2 = filter2;
        Filter3 = filter3;
        Filter4 = filter4;
        Filter5 = filter5;
        Filter6 = filter6;
        Filter7 = filter7;
        Filter8 = filter8;
        Filter9 = filter9;
        Filter10 = filter10;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParametricEQ"/> class using the values
    /// from an existing instance of <see cref="ParametricEQ"/>, cloning it in the process.
    /// </summary>
    /// <param name="other">The other <see cref="ParametricEQ"/> instance to be cloned.</param>
    public ParametricEQ(ParametricEQ other)
    {
        // Because this is a record, the compiler-made clone behind with-expressions calls this
        // constructor, so with-expressions copy deeply too. A null source throws before any
        // property is set.
        ArgumentNullException.ThrowIfNull(other, nameof(other));

        IsEnabled = other.IsEnabled;
        // Each filter goes through Filter's copy constructor instead of being assigned, so the
        // clone and the source hold separate filters and editing one leaves the other unchanged.
        Filter1 = new Filter(other.Filter1);
        Filter2 = new Filter(other.Filter2);
        Filter3 = new Filter(other.Filter3);
        Filter4 = new Filter(other.Filter4);
        Filter5 = new Filter(other.Filter5);
        Filter6 = new Filter(other.Filter6);
        Filter7 = new Filter(other.Filter7);
        Filter8 = new Filter(other.Filter8);
        Filter9 = new Filter(other.Filter9);
        Filter10 = new Filter(other.Filter10);
    }
}
