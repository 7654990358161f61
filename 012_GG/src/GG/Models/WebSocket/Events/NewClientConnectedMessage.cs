/*
 * Builds the new-client-connected event, setting Data to an empty anonymous object instead of
 * leaving it unset.
 */
namespace GG.Models.WebSocket.Events;

public static class NewClientConnectedMessage {
    private static readonly string s_newClientConnected = "EVENT_NEW_CLIENT_CONNECTED";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_newClientConnected,
            Data = new { }
        };
        return eventToBuild;
    }
}
