/*
 * Pairs a binding value with its type, which Newtonsoft.Json maps to the snake_case keys
 * binding_value and binding_type.
 */
namespace QuaraTix.Models.Quickset.GG.Shared.Bindings;

using Newtonsoft.Json;

public record QuicksetBinding( string Id, string Type )
{
    [JsonProperty( "binding_value" )]
    public string Id
    {
        get;
        init;
    } = Id;

    [JsonProperty( "binding_type" )]
    public string Type
    {
        get;
        init;
    } = Type;
}
