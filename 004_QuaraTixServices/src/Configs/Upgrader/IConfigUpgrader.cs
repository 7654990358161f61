/*
 * Declares upgrading a Config and reading its current version as an int.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs.Upgrader;

public interface IConfigUpgrader
{
    Config Upgrade(Config config);

    int GetCurrentVersion(Config config);
}
