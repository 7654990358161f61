using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace QuaraTix.Models.Contentful
{
    /// <summary>
    /// A container class to help deserialize Contentful's APis.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public record ContentfulImageData
    {
        /// <summary>
        /// The URL for the image.
        /// </summary>
        public string ImageUrl { get; init; }

        /// <summary>
        /// The mediasrc for the image.
        /// </summary>
        public string MediaSrc { get; init; }

        /// <summary>
        /// The mime type for the image.
        /// </summary>
        public string MimeType { get; init; }
    }
}
