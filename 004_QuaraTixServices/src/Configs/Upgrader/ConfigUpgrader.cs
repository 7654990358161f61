/*
 * Each call asks the factory for the upgrader that matches the config's virtual audio device, then
 * either runs that upgrader's upgrade or reads its latest schema version. A null config throws
 * ArgumentNullException before the factory is reached.
 */
using System;
using QuaraTix.Models.Configs;
using QuaraTix.Services.Configs.Upgrader.VadConfig;

namespace QuaraTix.Services.Configs.Upgrader;

public class ConfigUpgrader : IConfigUpgrader
{
    private readonly IVadConfigUpgraderFactory _vadConfigUpgraderFactory;

    public ConfigUpgrader(IVadConfigUpgraderFactory vadConfigUpgraderFactory)
    {
        _vadConfigUpgraderFactory = vadConfigUpgraderFactory ?? throw new ArgumentNullException(nameof(vadConfigUpgraderFactory));
    }

    public Config Upgrade(Config config)
    {
        return config != null
            ? _vadConfigUpgraderFactory.GetUpgrader(config).Upgrade(config)
            : throw new ArgumentNullException(nameof(config));
    }

    public int GetCurrentVersion(Config config)
    {
        return config != null
            ? _vadConfigUpgraderFactory.GetUpgrader(config).LatestVersion
            : throw new ArgumentNullException(nameof(config));
    }
}
