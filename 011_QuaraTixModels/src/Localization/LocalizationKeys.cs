/*
 * Wraps a single Locale, which stays null until assigned.
 */
namespace QuaraTix.Models.Localization
{
    public record LocalizationKeys
    {
        public Locale Locale { get; set; }
    }
}
