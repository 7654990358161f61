/*
 * Root object wrapping a single Locale, which may be null.
 */
namespace QuaraTix.Models.ActionsLocalization;

public class LocalizationKeys
{
    public Locale? Locale { get; set; }
}
