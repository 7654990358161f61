/*
 * Builds the event for an SSE command binding by wrapping the command ID in a small payload
 * record.
 */
using System.Text.Json.Serialization;
namespace GG.Models.WebSocket.Events;

public static class SseCommandBindingMessage {
    public static readonly string s_sseCommandBinding = "EVENT_SSE_COMMAND_BINDING";

    public static WebSocketEvent Build(int commandId) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_sseCommandBinding,
            Data = new SseCommandBindingData() {
                CommandId = commandId
            }
        };
        return eventToBuild;
    }

    internal sealed record SseCommandBindingData() {
        /// <summary>
        /// Unlike the lowercase field names in the other payloads, this JSON name is PascalCase
        /// CommandId, so listeners must read that exact key.
        /// </summary>
        [JsonPropertyName("CommandId")]
        public int CommandId { get; set; }
    }
}
