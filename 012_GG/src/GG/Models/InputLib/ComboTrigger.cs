using System.Text.Json.Serialization;

namespace GG.Models.InputLib;

/// <summary>
/// One key or button combination: the HID usage (page and code), the modifier keys held with it
/// and the direction (press or release) that fires it. It travels as JSON to and from old GG and
/// the front end, and its fields fill one InputLib trigger record.
/// </summary>
public record ComboTrigger
{
    [JsonPropertyName("type")] public byte Type { get; set; }

    [JsonPropertyName("page")] public byte Page { get; set; }

    [JsonPropertyName("hidCode")] public ushort HIDCode { get; set; }

    [JsonPropertyName("modifier")] public byte Modifier { get; set; }

    [JsonPropertyName("direction")] public byte Direction { get; set; }
}
