/*
 * Builds the shutdown WebSocket event, which has a name but no Data payload.
 */
namespace GG.Models.WebSocket.Events;

public static class ShutdownMessage {
    public static readonly string s_shutdown = "EVENT_SHUTDOWN";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_shutdown
        };
        return eventToBuild;
    }
}
