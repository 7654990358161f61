/*
 * Builds the two PrismSync WebSocket events: a reset-idle event with no payload, and a trigger
 * event that carries a type byte and a 16-bit code.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class PrismSyncResetIdleMessage {
    public static readonly string s_prismSyncResetIdle = "EVENT_PRISMSYNC_RESETIDLE";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_prismSyncResetIdle
        };
        return eventToBuild;
    }
}

public static class PrismSyncTriggerMessage {
    public static readonly string s_prismSyncTrigger = "EVENT_PRISMSYNC_TRIGGER";

    public static WebSocketEvent Build(byte type, ushort code) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_prismSyncTrigger,
            Data = new PrismSyncTriggerData() {
                Type = type,
                Code = code
            }
        };
        return eventToBuild;
    }

    /// <summary>
    /// Serializes as lowercase type and code fields, and the byte and ushort types hold type to
    /// 0–255 and code to 0–65535.
    /// </summary>
    internal sealed record PrismSyncTriggerData() {
        [JsonPropertyName("type")]
        public byte Type { get; set; }

        [JsonPropertyName("code")]
        public ushort Code { get; set; }
    }
}
