/*
 * Pair of options that adjust how a service-driven update behaves.
 */
namespace GG.Models.AppUpdate.WindowsService;

public record UpdateServiceFlags
{
    public bool SkipOpenFrontend { get; set; }
    public bool SilentInstallerUpdate { get; set; }
}
