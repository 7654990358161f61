using System.Text.Json.Serialization;

namespace GG.Models.InputLib;

/// <summary>
/// The combination of a universal trigger, which also says whether it still fires while other
/// modifiers are held.
/// </summary>
public record UniversalTriggerCombo : ComboTrigger
{
    [JsonPropertyName("supportsModifiers")] public byte SupportsModifiers { get; set; }
}
