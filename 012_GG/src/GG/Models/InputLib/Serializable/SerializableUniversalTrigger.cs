
/*
 * Serializable trigger record that holds a command, a target id, a kind, a tie and the trigger's
 * data as a string.
 */
namespace GG.Models.InputLib.Serializable;

public record SerializableUniversalTrigger
{
    public int Command { get; set; }
    public required string TriggerData { get; set; }
    public int TargetId { get; set; }
    public UniversalTriggerKind Kind { get; set; }
    public UniversalTriggerTie Tie { get; set; }
}
