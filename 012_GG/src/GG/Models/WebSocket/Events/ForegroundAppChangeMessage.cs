/*
 * Builds the WebSocket event reporting a change of foreground application. It wraps the executable
 * path, process ID and window handle in a payload serialized as path, pid and hwnd.
 */
using System.Text.Json.Serialization;
namespace GG.Models.WebSocket.Events;

public static class ForegroundAppChangeMessage {
    private static readonly string s_foregroundAppChange = "EVENT_FOREGROUND_APP_CHANGE";

    public static WebSocketEvent Build (string path, uint pid, uint hwnd) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_foregroundAppChange,
            Data = new ForegroundAppChangeData() {
                Path = path,
                Pid = pid,
                Hwnd = hwnd
            }
        };
        return eventToBuild;
    }

    /// <summary>
    /// Unlike the device module payloads, this record has no version field, and Path must be set at
    /// construction.
    /// </summary>
    internal sealed record ForegroundAppChangeData() {
        [JsonPropertyName("path")]
        public required string Path { get; set; }

        [JsonPropertyName("pid")]
        public uint Pid { get; set; }
        
        [JsonPropertyName("hwnd")]
        public uint Hwnd { get; set; }
    }
}
