/*
 * Holds three address strings, each read from its own JSON key, with none left null.
 */
using System.Text.Json.Serialization;

namespace GG.Models.CoreProps;

public record CoreProps
{
    [JsonPropertyName("encryptedAddress")]
    public string EngineEncryptedAddress { get; set; }

    [JsonPropertyName("ggEncryptedAddress")]
    public string GGEncryptedAddress { get; set; }

    [JsonPropertyName("address")]
    public string GGGamesenseAddress { get; set; }

    /// <summary>
    /// Every property starts as an empty string, so a key missing from the JSON leaves an empty
    /// value instead of null.
    /// </summary>
    public CoreProps()
    {
        EngineEncryptedAddress = string.Empty;
        GGEncryptedAddress = string.Empty;
        GGGamesenseAddress = string.Empty;
    }
}
