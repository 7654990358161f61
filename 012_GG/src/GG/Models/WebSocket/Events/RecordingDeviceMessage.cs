using GG.Models.InputLib;

namespace GG.Models.WebSocket.Events;

/// <summary>
/// Sends a recorded device input event. The camelCase name is what the JS side listens for.
/// </summary>
public static class RecordingDeviceMessage {
    // Note: This does not follow convention in other code as it needs to match what the JS is listening for
    public static readonly string s_recordingEvent = "recordedDeviceEvent";

    public static WebSocketEvent Build(DeviceEventRecording recordingEvent) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_recordingEvent,
            Data = recordingEvent
        };
        return eventToBuild;
    }
}
