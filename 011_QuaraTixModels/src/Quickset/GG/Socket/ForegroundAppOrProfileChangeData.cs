/*
 * Carries a profile change with the profile's name, type and configs. The change flag reads and
 * writes under the JSON key hasLoadoutChange.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared.Configs;

namespace QuaraTix.Models.Quickset.GG.Socket;

public record ForegroundAppOrProfileChangeData(
    [property: JsonProperty("hasLoadoutChange")] bool HasProfileChange,
    string ProfileName,
    string ProfileType,
    IEnumerable<QuicksetConfig> Configs
);
