namespace Tools.Tests;

public class RunStatsElevatedTests
{
    [Fact]
    public void RunElevated_returns_minus_one_for_a_program_that_does_not_exist()
    {
        Assert.Equal(-1, runStatsElevated.runStatsElevated.RunElevated("no-such-program-" + Guid.NewGuid(), ""));
    }
}
