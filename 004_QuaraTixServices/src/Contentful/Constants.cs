/*
 * Translates the program's own locale codes into Contentful locale codes through one fixed lookup
 * table.
 */
using System.Collections.Generic;

namespace QuaraTix.Services.Contentful
{
    public static class Constants
    {
        private static readonly Dictionary<string, string> _contentfulLocales = new Dictionary<string, string>
        {
            { "en_US", "en-US" },
            { "es", "es" },
            { "fr", "fr" },
            { "de", "de" },
            { "it", "it" },
            { "ja", "ja" },
            { "ko", "ko" },
            { "pt", "pt" },
            { "pt_br", "pt-BR" },
            { "ru_RU", "ru-RU" },
            { "zh_hans", "zh-Hans" },
            { "zh_hant", "zh-Hant" },
            { "zh_HK", "zh-Hant-HK" }
        };

        /// <summary>
        /// An unlisted code throws KeyNotFoundException and a null code throws
        /// ArgumentNullException; keys are case-sensitive, so "EN_US" fails.
        /// </summary>
        public static string GetContentfulLocale(string ggIso) => _contentfulLocales[ggIso];
    }
}
