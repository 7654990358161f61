/*
 * Wraps one QuicksetProfile so Newtonsoft.Json reads and writes it under the "activeLoadout" key.
 */
namespace QuaraTix.Models.Quickset.GG.RestApi;

using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared;

public record ActiveProfileContent( QuicksetProfile ActiveProfile )
{
    [JsonProperty( "activeLoadout" )]
    public QuicksetProfile ActiveProfile
    {
        get;
        init;
    } = ActiveProfile;
}
