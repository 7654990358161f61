/*
 * One stored key and value for an app, with creation and update times, mapped to snake_case JSON
 * keys.
 */
using System.Text.Json.Serialization;

namespace GG.Models.AppKeyStore;

public record AppKeyStoreData
{
    [JsonPropertyName("app")] public required string App { get; set; }

    [JsonPropertyName("key")] public required string Key { get; set; }

    [JsonPropertyName("value")] public required string Value { get; set; }

    /// <summary>
    /// Every member is required, so System.Text.Json throws when any of the five keys is absent.
    /// </summary>
    [JsonPropertyName("created_at")] public required DateTimeOffset CreatedAt { get; set; }

    [JsonPropertyName("updated_at")] public required DateTimeOffset UpdatedAt { get; set; }
}
