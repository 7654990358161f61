/*
 * Node of a taskbar menu tree: Children holds nested items, empty by default, and JSON names are
 * lower camelCase.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Taskbar;

public record MenuItem
{
    [JsonPropertyName("uuid")]
    public required string UUID { get; set; }

    [JsonPropertyName("text")]
    public required string Text { get; set; }

    [JsonPropertyName("style")]
    public required MenuItemStyle Style { get; set; }

    [JsonPropertyName("children")]
    public List<MenuItem> Children { get; set; } = [];
}
