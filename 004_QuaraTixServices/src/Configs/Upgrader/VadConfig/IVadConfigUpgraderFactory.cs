/*
 * Picks an IVadConfigUpgrader for a given Config.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig;

public interface IVadConfigUpgraderFactory
{
    IVadConfigUpgrader GetUpgrader(Config config);
}
