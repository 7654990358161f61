/*
 * Aux settings built on Types.BaseGameApoConfig, carrying schema version 4 as a constant.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Models.Configs.Types.V4;

public record AuxConfig : Types.BaseGameApoConfig
{
    [JsonIgnore]
    public new const int SchemaVersion = 4;
}
