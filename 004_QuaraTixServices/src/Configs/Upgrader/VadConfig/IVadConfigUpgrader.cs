/*
 * Declares an upgrade over a Config and exposes a LatestVersion number.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig;

public interface IVadConfigUpgrader
{
    Config Upgrade(Config config);

    int LatestVersion { get; }
}
