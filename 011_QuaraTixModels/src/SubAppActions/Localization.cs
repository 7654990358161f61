/*
 * Pairs a locale with its text; the init properties copy the constructor arguments and serialize
 * in camelCase.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubAppActions
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record Localization(string Locale, string LocalizationText)
    {
        public string Locale { get; init; } = Locale;
        public string LocalizationText { get; init; } = LocalizationText;
    }
}
