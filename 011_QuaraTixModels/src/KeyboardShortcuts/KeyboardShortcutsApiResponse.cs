/*
 * JSON shapes for keyboard shortcuts, plus a value record pairing an action, a device role and a
 * type.
 */
using Newtonsoft.Json;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.AudioSettings;
using System;
using System.Collections.Generic;

namespace QuaraTix.Models.KeyboardShortcuts;

public record KeyboardShortcut
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("trigger_data")]
    public string TriggerData { get; set; }

    /// <summary>
    /// Left out of the output when null, and a JSON null leaves the property unset.
    /// </summary>
    [JsonProperty("default_trigger", NullValueHandling = NullValueHandling.Ignore)]
    public string DefaultTrigger { get; set; }
}

public record KeyboardShortcutsList
{
    [JsonProperty("keyboardShortcuts")]
    public IEnumerable<KeyboardShortcut> KeyboardShortcuts { get; set; }
}

/// <summary>
/// Positional record, so two events with equal Action, Role and Type compare equal.
/// </summary>
public record ShortcutEvent(
    EventAction Action,
    DeviceRole Role,
    Type Type
    );
