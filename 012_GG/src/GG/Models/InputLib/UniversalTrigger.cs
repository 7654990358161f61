using System.Text.Json;
using System.Text.Json.Serialization;
using GG.Models.InputLib.Serializable;

namespace GG.Models.InputLib;

/// <summary>
/// A universal trigger as the front end posts it: the combination that fires it and the target
/// (command or shortcut id) it fires.
/// </summary>
public record UniversalTrigger
{
    [JsonPropertyName("trigger")] public required UniversalTriggerCombo Trigger { get; set; }

    [JsonPropertyName("targetId")] public int TargetId { get; set; }

    [JsonPropertyName("kind")] public UniversalTriggerKind Kind { get; set; }

    [JsonPropertyName("tie")] public UniversalTriggerTie Tie { get; set; }

    /// <summary>
    /// The record that InputLibDeploymentService turns into bytes, with the given command id.
    /// </summary>
    public SerializableUniversalTrigger Serialize(UniversalTriggerTypeId command) => new()
    {
        Command = (int)command,
        TriggerData = JsonSerializer.Serialize(Trigger),
        TargetId = TargetId,
        Kind = Kind,
        Tie = Tie,
    };
}
