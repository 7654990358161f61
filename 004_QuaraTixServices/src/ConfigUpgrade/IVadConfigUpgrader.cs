/*
 * Declares upgrading a config to a newer schema version for one virtual audio device.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Services.ConfigUpgrade
{
    public interface IVadConfigUpgrader
    {
        Config Upgrade(Config config);
    }
}
