/*
 * Holds one locale: an Iso string plus common and QuaraTix localization groups, both created
 * non-null.
 */
using QuaraTix.Models.Localization.QuaraTix;

namespace QuaraTix.Models.Localization
{
    public record Locale
    {
        public string Iso { get; set; }

        public CommonLocalizations Common { get; set; } = new();

        public QuaratixLocalizations Quaratix { get; set; } = new();
    }
}
