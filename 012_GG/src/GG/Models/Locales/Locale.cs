using System.Text.Json.Serialization;

namespace GG.Models.Locales;

/// <summary>
/// A locale the user can pick: its ISO code and its language name in the current UI locale.
/// </summary>
public record Locale
{
    [JsonPropertyName("iso")] public string Iso { get; set; } = string.Empty;

    [JsonPropertyName("language")] public string Language { get; set; } = string.Empty;
}
