/*
 * Declares JSON records for product overlay data: ProductOverlaySetting reads PascalCase keys,
 * while ProductOverlays reads camelCase ones and wraps a list of OverlaySetting entries.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public sealed record ProductOverlaySetting
{
    [JsonPropertyName("Id")] public int Id { get; set; }

    [JsonPropertyName("Name")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("IsEnabled")] public bool IsEnabled { get; set; }
}

public sealed record ProductOverlays
{
    /// <summary>
    /// Empty when the key is absent; record equality compares this list by reference, not by its
    /// items.
    /// </summary>
    [JsonPropertyName("settings")] public List<OverlaySetting> Settings { get; set; } = [];

    [JsonPropertyName("subAppOverlaysEnabled")]
    public bool SubAppOverlaysEnabled { get; set; }
}
