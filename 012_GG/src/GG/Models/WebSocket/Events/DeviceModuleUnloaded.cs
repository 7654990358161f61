/*
 * Builds the WebSocket event sent when a device module is unloaded. It pairs a fixed event name
 * with a versioned payload, and the attributes set the payload's JSON field names.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class DeviceModuleUnloaded {
    private static readonly string s_deviceModuleUnloaded = "EVENT_DEVICE_MODULE_UNLOADED";

    public static WebSocketEvent Build (string moduleID, int? engineID = null) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_deviceModuleUnloaded,
            Data = new DeviceModuleUnloadedDataV1() {
                ModuleID = moduleID,
                EngineID = engineID
            }
        };
        
        return eventToBuild;
    }

    internal sealed record DeviceModuleUnloadedDataV1() {
        [JsonPropertyName("version")]
        public int Version { get; } = 1;
        [JsonPropertyName("moduleID")]
        public required string ModuleID { get; init; }
        /// <summary>
        /// When the caller passes no engineID, this property is omitted from the JSON instead of
        /// being written as null.
        /// </summary>
        [JsonPropertyName("engineID"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? EngineID { get; init; }
    }
}
