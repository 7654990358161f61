/*
 * Holds a versioned list of PresetInfoV1 entries, and a new instance starts with an empty,
 * non-null list.
 */
namespace QuaraTix.Models.Quickset.GG.Shared;

using Newtonsoft.Json;

public record PresetListV1
{
    [JsonProperty( "version" )]
    public int Version
    {
        get;
        private set;
    }

    [JsonProperty( "presets" )]
    public List<PresetInfoV1> Presets
    {
        get;
        set;
    }

    public PresetListV1()
    {
        // Starts at 1, but Newtonsoft.Json can still overwrite it through the private setter
        // because of the attribute.
        Version = 1;
        Presets = [ ];
    }
}
