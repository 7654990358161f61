/*
 * Carries a keyboard shortcut's id and trigger JSON, without its default.
 */
namespace GG.Models.InputLib.Serializable;

public record SerializableKeyboardShortcut
{
    public int Id { get; set; }
    public required string TriggerData { get; set; }
}
