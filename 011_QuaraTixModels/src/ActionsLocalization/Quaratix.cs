namespace QuaraTix.Models.ActionsLocalization;

/// <summary>
/// Groups action labels under the Quaratix key of the localization file.
/// </summary>
public class Quaratix
{
    public Actions? Actions { get; set; }
}
