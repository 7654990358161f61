/*
 * Event arguments carrying a locale name, given at construction yet still publicly settable.
 */
namespace QuaraTix.Models.Events.GgLocalization;

public class GgLocaleEventArgs : EventArgs
{
    public string? CurrentLocale { get; set; }

    public GgLocaleEventArgs(string currentLocale)
    {
        CurrentLocale = currentLocale;
    }
}
