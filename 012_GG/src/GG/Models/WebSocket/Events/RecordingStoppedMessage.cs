/*
 * Builds the payload-less event announcing that device event recording stopped, under a camel-case
 * event name.
 */
namespace GG.Models.WebSocket.Events;

public static class RecordingStoppedMessage {
    public static readonly string s_recordingStopped = "stoppedDeviceEventRecording";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_recordingStopped
        };
        return eventToBuild;
    }
}
