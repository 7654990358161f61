using Microsoft.Extensions.DependencyInjection;
using QuaraTix.IoC.Extensions;
using QuaraTix.Models.Heartbeat;

namespace QuaraTix.Tests;

public class ConventionsTests
{
    [Fact]
    public void AddSonarByConventions_registers_a_class_under_its_preferred_interface()
    {
        // Under the test host the entry assembly is not the engine's, so the assemblies are named.
        using var provider = new ServiceCollection()
            .AddSonarByConventions([typeof(IDateTimeInfo).Assembly])
            .BuildServiceProvider();

        var dateTimeInfo = provider.GetRequiredService<IDateTimeInfo>();

        Assert.IsType<DateTimeInfo>(dateTimeInfo);
        Assert.Same(dateTimeInfo, provider.GetRequiredService<IDateTimeInfo>());
    }
}
