/*
 * Plain Newtonsoft.Json records describing one fallback device, with a derived record that adds
 * previous/next flags on top of a copy of an existing entry.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Fallback
{
    public record ExtendedFallbackDeviceData : FallbackDeviceData
    {
        [JsonProperty("isPrevious")]
        public bool IsPrevious { get; set; }

        [JsonProperty("isNext")]
        public bool IsNext { get; set; }

        /// <summary>
        /// Calls the record's copy constructor, so every base property, HwId included, is copied
        /// from the given entry before the two flags are set.
        /// </summary>
        public ExtendedFallbackDeviceData(
            FallbackDeviceData fallbackDeviceData,
            bool isPrevious,
            bool isNext) : base(fallbackDeviceData)
        {
            IsPrevious = isPrevious;
            IsNext = isNext;
        }

        /// <summary>
        /// Newtonsoft.Json builds instances through this parameterless constructor when
        /// deserializing, since the other constructor has no JSON-matched parameters.
        /// </summary>
        public ExtendedFallbackDeviceData()
        {
        }
    }

    public record FallbackDeviceData
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("isSteelseriesWirelessSupported")]
        public bool IsSteelseriesWirelessSupported { get; set; }

        [JsonProperty("isSteelseriesWirelessConnected")]
        public bool IsSteelseriesWirelessConnected { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isExcluded")]
        public bool IsExcluded { get; set; }

        /// <summary>
        /// Kept only in memory: never written to or read from JSON, though the copy constructor
        /// still carries it over.
        /// </summary>
        [JsonIgnore]
        public string HwId { get; set; }
    }
}
