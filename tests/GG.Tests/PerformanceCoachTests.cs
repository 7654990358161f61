/*
 * Checks that the performance coach starts disabled and that each UpdateConfig is read back by
 * GetConfig, including through a second resolution of the service from the host.
 */
using GG.Models.AimTools.PerformanceCoach;
using GG.Services.AimTools.PerformanceCoach;

namespace GG.Tests;

public class PerformanceCoachTests
{
    [Fact]
    public void The_config_is_kept_in_the_key_store()
    {
        using var host = new GGServicesHost();
        var coach = host.Get<IPerformanceCoachService>();

        Assert.False(coach.GetConfig().Enabled);

        coach.UpdateConfig(new PerformanceCoachConfig { Enabled = true, Shortcut = null });
        Assert.True(host.Get<IPerformanceCoachService>().GetConfig().Enabled);

        coach.UpdateConfig(new PerformanceCoachConfig { Enabled = false, Shortcut = null });
        Assert.False(coach.GetConfig().Enabled);
    }
}
