/*
 * Feature state record serialized with camelCase property names, plus an extension turning a
 * Feature value into a lower snake-case string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Features
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record FeatureData
    {
        /// <summary>
        /// Written and read as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Feature Id { get; set; }
        public bool IsEnabled { get; set; }
        public object Data { get; set; }
    }

    public static class FeatureExtensions
    {
        public static string ToLowerSnakeCase(this Feature feature)
        {
            // The final ToLowerInvariant lowercases the converter's output regardless of culture.
            return EnumHelpers.SnakeCaseConverter
                .Convert(feature.ToString())
                .ToLowerInvariant();
        }
    }
}
