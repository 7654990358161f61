/*
 * Holds a JSON-serialized map from each device role to a device string under key "devices"; the
 * dictionary starts empty and has no setter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Onboarding;

public record OnboardingDevices
{
    [JsonProperty("devices")]
    public IDictionary<DeviceRole, string> Devices { get; } = new Dictionary<DeviceRole, string>();
}
