/*
 * Record holding a shortcut id, read by Newtonsoft.Json as camelCase "shortcutId"; Required.Always
 * makes deserialization fail when it is missing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Events.KeyboardShortcut;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record KeyboardShortcutData
{
    private int _shortcutId;
    [JsonProperty(Required = Required.Always)]
    public int ShortcutId
    {
        get => _shortcutId;
        set => _shortcutId = value;
    }
}
