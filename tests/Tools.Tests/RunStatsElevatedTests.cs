/*
 * Checks that RunElevated returns the started program's exit code, or -1 when the program cannot
 * be found.
 */
namespace Tools.Tests;

public class RunStatsElevatedTests
{
    [Fact]
    public void RunElevated_starts_the_program_and_returns_its_exit_code()
    {
        Assert.Equal(3, runStatsElevated.runStatsElevated.RunElevated("sh", "-c \"exit 3\""));
    }

    [Fact]
    public void RunElevated_returns_minus_one_for_a_program_that_does_not_exist()
    {
        Assert.Equal(-1, runStatsElevated.runStatsElevated.RunElevated("no-such-program-" + Guid.NewGuid(), ""));
    }
}
