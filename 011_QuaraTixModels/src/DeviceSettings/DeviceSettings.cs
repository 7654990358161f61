/*
 * Defines JSON shapes for device audio settings using Newtonsoft.Json: a record pairing a device
 * with a Settings group and a flash flag, a socket event payload listing changed settings, and
 * event args carrying one device and setting pair. Optional values that are null are left out of
 * the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.DeviceSettings;

public class DeviceSettingEventArgs : EventArgs
{
    public string? Device { get; init; }
    public Setting? Setting { get; init; }

    public DeviceSettingEventArgs(string device, Setting setting)
    {
        Device = device;
        Setting = setting;
    }
}

public record DeviceSettings
{
    public string? Device { get; set; }
    public Settings? Settings { get; set; }
    public bool SaveToFlash { get; set; }
}

/// <summary>
/// Required.Always makes deserialization throw if Device, ChangedSettings or NewGlobalSettings is
/// missing or null in the payload.
/// </summary>
public record DeviceSettingSocketEvent
{
    [JsonProperty(Required = Required.Always)]
    public string? Device { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string[]? ChangedSettings { get; set; }

    [JsonProperty(Required = Required.Always)]
    public Dictionary<string, Setting>? NewGlobalSettings { get; set; }
}

public record Setting
{
    public string? Type { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Current { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool? Mute { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public float? Volume { get; set; }
}

/// <summary>
/// The snake-case strategy names these properties audio_path, headphone_out and line_out in JSON.
/// </summary>
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public record Settings
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Setting? AudioPath { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Setting? HeadphoneOut { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Setting? LineOut { get; set; }
}
