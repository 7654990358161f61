/*
 * Builds the WebSocket event sent when a device module is unlocked. Its payload carries the module
 * ID, an optional engine ID and a version fixed at 1.
 */
using System.Text.Json.Serialization;
namespace GG.Models.WebSocket.Events;

public static class DeviceModuleUnlocked {
    private static readonly string s_deviceModuleUnlocked = "EVENT_DEVICE_MODULE_UNLOCKED";

    public static WebSocketEvent Build (string moduleID, int? engineID = null) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_deviceModuleUnlocked,
            Data = new DeviceModuleUnlockedDataV1() {
                ModuleID = moduleID,
                EngineID = engineID
            }
        };
        
        return eventToBuild;
    }

    internal sealed record DeviceModuleUnlockedDataV1() {
        [JsonPropertyName("version")]
        public int Version { get; } = 1;
        [JsonPropertyName("moduleID")]
        public required string ModuleID { get; init; }
        /// <summary>
        /// Omitted from the serialized payload when null, so an event built without engineID
        /// carries only version and moduleID.
        /// </summary>
        [JsonPropertyName("engineID"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? EngineID { get; init; }
    }
}
