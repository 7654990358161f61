/*
 * Wraps a sequence of QuicksetConfig entries, which Newtonsoft.Json maps to and from the "configs"
 * key.
 */
namespace QuaraTix.Models.Quickset.GG.RestApi;

using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared.Configs;

public record ConfigsContent( IEnumerable<QuicksetConfig> Configs )
{
    [JsonProperty( "configs" )]
    public IEnumerable<QuicksetConfig> Configs
    {
        get;
        init;
    } = Configs;
}
