/*
 * Holds a config's id, metadata and type under config_* JSON keys; only Type is init-only, so it
 * cannot be reassigned after initialization.
 */
namespace QuaraTix.Models.Quickset.GG.Shared.Configs;

using Newtonsoft.Json;

public record QuicksetConfig
{
    [JsonProperty( "config_id" )]
    public string Id
    {
        get;
        set;
    }

    [JsonProperty( "config_metadata" )]
    public string Metadata
    {
        get;
        set;
    }

    [JsonProperty( "config_type" )]
    public string Type
    {
        get;
        init;
    }
}
