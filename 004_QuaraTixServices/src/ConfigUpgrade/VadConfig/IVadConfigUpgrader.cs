/*
 * Declares upgraders that expose a LatestVersion and upgrade a Config, and a factory that picks
 * the upgrader to use for a given Config.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.ConfigUpgrade.VadConfig
{
    public interface IVadConfigUpgrader
    {
        public int LatestVersion { get; }

        public Config Upgrade(Config config);
    }

    public interface IVadConfigUpgraderFactory
    {
        public IVadConfigUpgrader GetUpgrader(Config config);
    }
}
