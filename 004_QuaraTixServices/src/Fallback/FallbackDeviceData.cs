/*
 * Record of one device's label, flags, id and excluded roles as read from or written to JSON.
 * Newtonsoft maps the camelCase names shown, and ExcludedRoles is get-only and starts empty, so
 * deserialization adds roles to the existing list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Fallback
{
    public record FallbackDeviceData
    {
        [JsonProperty("label")]
        public string Label { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("isWirelessConnected")]
        public bool IsWirelessConnected { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("excludedRoles")]
        public List<DeviceRole> ExcludedRoles { get; } = new List<DeviceRole>();
    }
}
