/*
 * Declares upgrading a Config and reading the version number a given Config currently carries.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.ConfigUpgrade;

public interface IConfigUpgrader
{
    Config Upgrade(Config config);
    int GetCurrentVersion(Config config);
}
