/*
 * Carries a sequence of EligibleDevice entries, which Newtonsoft.Json maps to and from the
 * "eligibleDevices" key.
 */
namespace QuaraTix.Models.Quickset.GG.RestApi;

using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared;

public record EligibleDevices( IEnumerable<EligibleDevice> Devices )
{
    [JsonProperty( "eligibleDevices" )]
    public IEnumerable<EligibleDevice> Devices
    {
        get;
        init;
    } = Devices;
}
