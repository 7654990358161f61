/*
 * Describes a preset for Newtonsoft JSON, mapping each property to a snake_case key. The
 * constructor fills metadata with an empty string, type with the sub-application name and game ids
 * with an empty list, so none starts out null.
 */
using App = QuaraTix.Models.Constants.SubApplication;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace QuaraTix.Models.Quickset.GG.Shared;

public record PresetInfoV1
{
    [JsonProperty("id")]
    public Guid ID { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// The setter is private, but the JsonProperty attribute still lets Newtonsoft fill it when
    /// deserializing.
    /// </summary>
    [JsonProperty("preset_metadata")]
    public string PresetMetadata { get; private set; }

    [JsonProperty("preset_type")]
    public string PresetType { get; private set; }

    [JsonProperty("game_ids")]
    public List<string> GameIds { get; set; }

    public PresetInfoV1()
    {
        PresetMetadata = string.Empty;
        PresetType = App.AppName;
        GameIds = [];
    }
}
