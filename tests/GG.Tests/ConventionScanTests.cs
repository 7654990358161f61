/*
 * Checks AddGGByConventions in two ways. First, a class found in a scanned assembly resolves under
 * its interface with its dependencies injected. Second, services registered before the scan are
 * left in place.
 */
using GG.Interop.Services.InputLib;
using GG.IoC.Extensions;
using Microsoft.Extensions.DependencyInjection;
using OSStandIns;

namespace GG.Tests;

public interface IClock { }

public class Clock : IClock { }

public interface IGreeter { IClock Clock { get; } }

public class Greeter(IClock clock) : IGreeter
{
    public IClock Clock { get; } = clock;
}

public class ConventionScanTests
{
    [Fact]
    public void The_GG_scan_registers_a_class_under_its_preferred_interface_with_GG_dependencies()
    {
        // Greeter's IClock is not registered when the scan looks at Greeter: it counts only
        // because its namespace is a GG one.
        var provider = new ServiceCollection()
            .AddGGByConventions([typeof(Greeter).Assembly])
            .BuildServiceProvider();

        var greeter = provider.GetRequiredService<IGreeter>();

        Assert.IsType<Greeter>(greeter);
        Assert.IsType<Clock>(greeter.Clock);
        // Two resolutions from the root provider give the same object, so the scan does not
        // register Greeter as transient.
        Assert.Same(greeter, provider.GetRequiredService<IGreeter>());
    }

    [Fact]
    public void The_scan_keeps_the_operating_system_stand_ins_registered_before_it()
    {
        var provider = new ServiceCollection()
            .AddOperatingSystemStandIns()
            .AddGGByConventions([typeof(InputLibInteropService).Assembly])
            .BuildServiceProvider();

        Assert.IsType<InputLibStandIn>(provider.GetRequiredService<IInputLibInteropService>());
    }
}
