using Newtonsoft.Json;

namespace QuaraTix.Models.Contentful
{
    /// <summary>
    /// The in-app toast message read from Contentful, with its image data.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public record InAppToastMessage
    {
        public string? Id { get; init; }

        public string Title { get; init; }

        public string ShortTitle { get; init; }

        public string? MediaSrc { get; init; }

        public string? MimeType { get; init; }

        public string ButtonText { get; init; }

        public string ButtonLink { get; init; }
    }
}
