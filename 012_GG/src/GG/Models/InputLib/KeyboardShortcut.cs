using GG.Models.InputLib.Serializable;

namespace GG.Models.InputLib;

/// <summary>
/// A keyboard shortcut kept by old GG. TriggerData is the JSON of a ComboTrigger.
/// </summary>
public record KeyboardShortcut
{
    public int Id { get; set; }
    public string TriggerData { get; set; } = string.Empty;
    public string DefaultTrigger { get; set; } = string.Empty;

    public SerializableKeyboardShortcut Serialize() => new() { Id = Id, TriggerData = TriggerData };
}
