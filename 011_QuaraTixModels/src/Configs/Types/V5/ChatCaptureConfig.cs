/*
 * Chat capture settings derived from Types.BaseCaptureConfig, with schema version 5 kept out of
 * JSON.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Models.Configs.Types.V5;

public record ChatCaptureConfig : Types.BaseCaptureConfig
{
    [JsonIgnore]
    public const int SchemaVersion = 5;
}
