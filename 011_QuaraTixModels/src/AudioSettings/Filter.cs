/*
 * Models one filter band (enabled flag, Q factor, frequency, gain and type) for Newtonsoft.Json,
 * which builds instances through the marked constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioSettings;

public record Filter
{
    [JsonConstructor]
    public Filter(bool isEnabled, float qFactor, float frequency, float gain, FilterType type)
    {
        IsEnabled = isEnabled;
        QFactor = qFactor;
        Frequency = frequency;
        Gain = gain;
        Type = type;
    }

    /// <summary>
    /// Throws on null, then copies every field; all are value types, so the copy shares nothing
    /// with other, and with-expressions use this constructor.
    /// </summary>
    public Filter(Filter other)
    {
        ArgumentNullException.ThrowIfNull(other);

        IsEnabled = other.IsEnabled;
        QFactor = other.QFactor;
        Frequency = other.Frequency;
        Gain = other.Gain;
        Type = other.Type;
    }

    [JsonProperty("enabled")] public bool IsEnabled { get; set; }

    [JsonProperty("qFactor")] public float QFactor { get; set; }

    [JsonProperty("frequency")] public float Frequency { get; set; }

    [JsonProperty("gain")] public float Gain { get; set; }

    [JsonProperty("type")]
    public FilterType Type { get; set; }

    /// <summary>
    /// Type values are read and written as camel-case strings such as "byPass" or "lowPass" rather
    /// than numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum FilterType
    {
        ByPass,
        LowPass,
        HighPass,
        BandPassPeakQ,
        BandPassPeak0dB,
        NotchFilter,
        AllPass,
        PeakingEQ,
        LowShelving,
        HighShelving
    }
}
