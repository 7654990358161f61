/*
 * Groups a profile's id and name with its config and binding sequences, and ActiveProfileContent
 * nests it; Configs and Bindings stay null unless initialized.
 */
namespace QuaraTix.Models.Quickset.GG.Shared;

using QuaraTix.Models.Quickset.GG.Shared.Bindings;
using QuaraTix.Models.Quickset.GG.Shared.Configs;

public record QuicksetProfile
{
    public string Id
    {
        get;
        init;
    }

    public string Name
    {
        get;
        init;
    }

    public IEnumerable<QuicksetConfig> Configs
    {
        get;
        init;
    }

    public IEnumerable<QuicksetBinding> Bindings
    {
        get;
        init;
    }
}
