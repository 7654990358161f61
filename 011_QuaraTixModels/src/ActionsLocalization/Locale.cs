namespace QuaraTix.Models.ActionsLocalization;

/// <summary>
/// Iso holds the locale code for the labels under Quaratix; both may be null.
/// </summary>
public class Locale
{
    public string? Iso { get; set; }
    public Quaratix? Quaratix { get; set; }
}
