/*
 * Wraps a PresetListV1 with the sub-application name as a versioned update payload, and the
 * constructor fills every field.
 */
namespace QuaraTix.Models.Quickset.GG.Shared;

using Newtonsoft.Json;

public record UpdatePresetsPayloadV1
{
    [JsonProperty( "version" )]
    public int Version
    {
        get;
        private set;
    }

    [JsonProperty( "presetList" )]
    public PresetListV1 PresetList
    {
        get;
        set;
    }

    [JsonProperty( "appName" )]
    public string AppName
    {
        get;
        private set;
    }

    [JsonProperty( "skipCreateFromPreset" )]
    public bool SkipCreateFromPreset
    {
        get;
        private set;
    }

    public UpdatePresetsPayloadV1()
    {
        Version = 1;
        // Only PresetList has a public setter, so callers replace or fill this empty list.
        PresetList = new();
        AppName = Constants.SubApplication.AppName;
        // Defaults to true; with a private setter, only deserialization can change it.
        SkipCreateFromPreset = true;
    }
}
