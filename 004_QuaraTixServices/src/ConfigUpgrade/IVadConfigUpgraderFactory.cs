/*
 * Declares choosing the upgrader that handles a given config.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.ConfigUpgrade
{
    public interface IVadConfigUpgraderFactory
    {
        IVadConfigUpgrader GetUpgrader(Config config);
    }
}
